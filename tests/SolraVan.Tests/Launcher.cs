using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ca;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SolraVan.Tests
{
    // A working folder where MainForm finds the game through Steam's libraryfolders.vdf, the R2 stand-in
    // of stubs/ serving this folder's r2/, and MainForm run as Program runs it, answering its dialogs.
    public sealed class Launcher : IDisposable
    {
        public static readonly string Stubs = FindStubs();
        public readonly string Root = Path.Combine(Path.GetTempPath(), "solravan-test-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Button texts for the next dialogs, in order; "OK" is used when none is left.
        /// </summary>
        public readonly Queue<string> Answers = new Queue<string>();
        /// <summary>
        /// Titles of the dialogs, in the order they were destroyed.
        /// </summary>
        public readonly List<string> Dialogs = new List<string>();
        private Process server;

        public Launcher(bool withGame = true)
        {
            var steamapps = Path.Combine(Root, Strings.M(), Strings.m());
            Directory.CreateDirectory(steamapps);
            // The one Steam library points at Root\library, where GameDir lies.
            File.WriteAllText(Path.Combine(steamapps, Strings.N()),
                "\"libraryfolders\"\n{\n\t\"0\"\n\t{\n\t\t\"path\"\t\t\"" + Path.Combine(Root, "library") + "\"\n\t}\n}\n");
            Directory.CreateDirectory(GameDir);
            if (withGame) File.Copy(Path.Combine(Stubs, "game.sh"), Path.Combine(GameDir, Strings.E()));
            Environment.CurrentDirectory = Root;
        }

        public string GameDir => Path.Combine(Root, "library", Strings.m(), Strings.P(), Strings.p());
        public string ModsDir => Path.Combine(GameDir, Strings.C());
        public string DisabledDir => Path.Combine(GameDir, Strings.ar());
        public string VersionsFile => Path.Combine(ModsDir, Strings.c());

        public void Manifest(string mods) =>
            Write(Path.Combine(Root, "r2", "manifest.json"), "{\"lastUpdated\": \"2026-12-01\", \"mods\": {" + mods + "}}");

        // A file of the zip that the bucket answers for the mod, at its path inside the zip.
        public void ModFile(string mod, string pathInZip) =>
            Write(Path.Combine(Root, "r2", "solravan-mods", Strings.bM(), mod, pathInZip), mod);

        /// <summary>
        /// GetProperty throws when the mod or its version is missing from the file.
        /// </summary>
        public string Version(string mod) =>
            JsonDocument.Parse(File.ReadAllText(VersionsFile)).RootElement.GetProperty("mods").GetProperty(mod).GetProperty("version").GetString();

        public static void Write(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        public void Serve()
        {
            Directory.CreateDirectory(Path.Combine(Root, "r2"));
            // The port is fixed, so only one test may run at a time; test parallelization is off
            // for the assembly.
            server = Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(Stubs, "r2_stub.py")}\" --port 18765 --root \"{Path.Combine(Root, "r2")}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            // Stderr is drained asynchronously so a full pipe cannot stall the stub.
            server.BeginErrorReadLine();
            // This blocks until the stub prints its first line; later stdout is never read.
            server.StandardOutput.ReadLine();
        }

        /// <summary>
        /// Single throws unless exactly one control on the form has the name.
        /// </summary>
        public static T Find<T>(MainForm form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

        public static async Task Until(Func<bool> condition)
        {
            // This makes at most 300 waits of 100 ms, about 30 seconds; the final check decides
            // the result.
            for (var i = 0; i < 300 && !condition(); i++) await Task.Delay(100);
            Assert.True(condition(), "timed out");
        }

        // Waits until RefreshModStatus has put the mod status at the top of the log box.
        public static Task StatusShown(MainForm form)
        {
            var log = Find<RichTextBox>(form, Strings.Y());
            return Until(() => log.Text.StartsWith(Strings.BG()) || log.Text.StartsWith(Strings.bA()));
        }

        // Runs MainForm with a message loop on the one UI thread of the tests, then the test's body once it is shown.
        public void Run(Func<MainForm, Task> body)
        {
            Exception failure = null;
            using var done = new ManualResetEventSlim();
            // Every form runs on the one STA thread, which outlives each test.
            UiJobs.Add(() =>
            {
                var form = new MainForm();
                // A Forms timer ticks on the UI thread, also inside a message box's modal loop, so
                // it can press that box's buttons.
                using var answerer = new System.Windows.Forms.Timer { Interval = 200 };
                answerer.Tick += (s, e) => AnswerDialogs();
                answerer.Start();
                form.Shown += async (s, e) =>
                {
                    try { await body(form); }
                    catch (Exception ex) { failure = ex; }
                    // Closing ends Application.Run, so done is set even when the body failed.
                    form.Close();
                };
                Application.Run(form);
                done.Set();
            });
            Assert.True(done.Wait(TimeSpan.FromMinutes(1)), "the launcher did not end");
            // This rethrows on the test thread with the original stack trace.
            if (failure != null) ExceptionDispatchInfo.Capture(failure).Throw();
        }

        private static readonly BlockingCollection<Action> UiJobs = StartUiThread();

        private static BlockingCollection<Action> StartUiThread()
        {
            var jobs = new BlockingCollection<Action>();
            // The thread is a background thread, so it does not keep the test process alive.
            var thread = new Thread(() => { foreach (var job in jobs.GetConsumingEnumerable()) job(); }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return jobs;
        }

        private void AnswerDialogs()
        {
            // The list is copied with ToList, since pressing a button closes the dialog and
            // changes OpenForms.
            foreach (var dialog in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
            {
                var buttons = dialog.Controls.OfType<Button>().ToList();
                var answer = Answers.Count > 0 ? Answers.Dequeue() : "OK";
                // Counted once its loop has returned: Mono runs timers and awaits inside that loop and loses a close made there.
                var title = dialog.Text;
                dialog.HandleDestroyed += (s, e) => Dialogs.Add(title);
                // The mnemonic marker is stripped, so "&Yes" matches "Yes". First throws if no
                // button has that text.
                buttons.First(b => b.Text.Replace("&", "") == answer).PerformClick();
            }
        }

        private static string FindStubs()
        {
            var dir = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs"))) dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            return Path.Combine(dir, "stubs");
        }

        public void Dispose()
        {
            // Killing the stub frees the port for the next test.
            if (server != null && !server.HasExited) server.Kill();
            // The games that a test started may still be writing into the folder.
            for (var i = 0; ; i++)
            {
                // There are up to 20 retries, 100 ms apart; the 21st IOException is thrown.
                try { Directory.Delete(Root, true); return; }
                catch (IOException) when (i < 20) { Thread.Sleep(100); }
            }
        }
    }
}
