using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ca;
using Xunit;

namespace SolraVan.Tests
{
    public class SelfUpdateTests
    {
        [Fact]
        public void AfterYesTheUpdateScriptGoesToTheScriptHostAndTheLauncherExits()
        {
            using var launcher = new Launcher();
            var host = ServeThePackage(launcher);
            launcher.Answers.Enqueue("Yes");

            // This task never completes, and nothing in the test closes the form, so the launcher
            // has to exit by itself.
            launcher.Run(form => new TaskCompletionSource<bool>().Task);

            Assert.Equal(new[] { Strings.aX() }, launcher.Dialogs);
            // The fake host writes one argument per line: four switches plus the script path make
            // five. It runs as a separate process, so the test polls for up to ten seconds.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(host) && File.ReadAllLines(host).Length == 5, 10000));
            var arguments = File.ReadAllLines(host);
            Assert.Equal(new[] { "-NoProfile", "-ExecutionPolicy", "Bypass", "-File" }, arguments.Take(4));
            var script = File.ReadAllText(arguments[4]);
            Assert.Contains("'" + Path.Combine(launcher.ModsDir, Strings.Be()) + "'", script);
            Assert.Contains("'" + Path.GetDirectoryName(Application.ExecutablePath) + "'", script);
            // The trailing line break makes sure the process id stands alone and is not just the
            // start of a longer number.
            Assert.Contains("$launcherPid = " + Process.GetCurrentProcess().Id + "\r\n", script);
            Assert.Contains("'" + Application.ExecutablePath + "'", script);
        }

        [Fact]
        public void AfterNoNothingIsStarted()
        {
            using var launcher = new Launcher();
            var host = ServeThePackage(launcher);
            launcher.Answers.Enqueue("No");

            launcher.Run(async form =>
            {
                await Launcher.Until(() => launcher.Dialogs.Count == 1);
                // This gives a wrongly started host time to write its file before its absence is
                // asserted.
                await Task.Delay(500);
            });

            Assert.False(File.Exists(host));
        }

        // Serves a manifest that lists only the launcher's package, and puts on PATH a script host
        // that writes the arguments it gets into the file returned.
        private static string ServeThePackage(Launcher launcher)
        {
            launcher.Manifest("\"" + Strings.Be() + "\": {\"version\": \"2\"}");
            Launcher.Write(Path.Combine(launcher.Root, "r2", "launcher", "SolraVan", Strings.Be(), "CHANGES.txt"), "2");
            launcher.Serve();
            var hostDir = Path.Combine(launcher.Root, "host");
            var recorded = Path.Combine(hostDir, "arguments.txt");
            // The printf puts each argument on its own line, which is what the five-line check
            // reads back.
            Launcher.Write(Path.Combine(hostDir, Strings.Bc()), "#!/bin/sh\nprintf '%s\\n' \"$@\" > \"" + recorded + "\"\n");
            // Without the execute bit the shell script would not be run from PATH.
            Process.Start("chmod", "+x \"" + Path.Combine(hostDir, Strings.Bc()) + "\"").WaitForExit();
            // Putting this folder first on PATH makes it win over any real host of the same name.
            Environment.SetEnvironmentVariable("PATH", hostDir + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            return recorded;
        }
    }
}
