/*
 * Drives MainForm's mod update flows through the Launcher helper. Each test sets up a manifest,
 * archived mod files and folders on disk, usually calls Serve, and then hands the form to Run's
 * callback. The callback polls with Until for log text, button states or dialog counts before it
 * acts, because the work finishes asynchronously. Checks made after Run inspect the files,
 * folders, recorded versions and dialog messages left behind. The tests cover the update on start,
 * reinstalling disabled mods, a failed install followed by a good one, a missing game folder, and
 * the status text with and without a served manifest.
 */
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using ca;
using Xunit;

namespace SolraVan.Tests
{
    public class UpdateTests
    {
        [Fact]
        public void TheAutomaticUpdateInstallsWhatTheManifestListsAndRemovesWhatItDoesNot()
        {
            using var launcher = new Launcher();
            // The manifest lists only these two mods, so the Stale folder written below is the one
            // expected to be deleted.
            launcher.Manifest("\"EmberCore\": {\"version\": \"3\"}, \"EmberCorePlugins\": {\"version\": \"1\"}");
            launcher.ModFile("EmberCore", "EmberCore/plugins/README.txt");
            // Both of these files sit under Mods/EmberCorePlugins/ in their archive, yet the
            // checks below expect them inside EmberCore's folder and not in a folder of their own.
            launcher.ModFile("EmberCorePlugins", "Mods/EmberCorePlugins/" + Strings.af());
            launcher.ModFile("EmberCorePlugins", "Mods/EmberCorePlugins/" + Strings.aG());
            Launcher.Write(Path.Combine(launcher.ModsDir, "Stale", "old.txt"), "not in the manifest");
            launcher.Serve();

            launcher.Run(async form =>
            {
                var log = Launcher.Find<RichTextBox>(form, Strings.Y());
                // Polls until the log starts with the short prefix, and only then asserts the
                // longer one that adds a path under the game folder.
                await Launcher.Until(() => log.Text.StartsWith(Strings.bA()));
                Assert.StartsWith(Strings.bA() + Path.Combine(launcher.GameDir, Strings.E()), log.Text);
                // After this update the two buttons end in the opposite states from the status
                // test below, where an update is still pending.
                Assert.False(Launcher.Find<Button>(form, Strings.z()).Enabled);
                Assert.True(Launcher.Find<Button>(form, Strings.ab()).Enabled);
            });

            var plugins = Path.Combine(launcher.ModsDir, "EmberCore", Strings.aE());
            Assert.True(File.Exists(Path.Combine(plugins, Strings.af())));
            Assert.True(File.Exists(Path.Combine(plugins, Strings.aG())));
            Assert.False(File.Exists(Path.Combine(launcher.ModsDir, "EmberCorePlugins", Strings.af())));
            Assert.False(Directory.Exists(Path.Combine(launcher.ModsDir, "Stale")));
            // Recorded versions match the manifest, 3 and 1, and not anything read from the files.
            Assert.Equal("3", launcher.Version("EmberCore"));
            Assert.Equal("1", launcher.Version("EmberCorePlugins"));
        }

        [Fact]
        public void InstallBringsDisabledModsBackThenDownloadsOnlyTheOutdatedMod()
        {
            using var launcher = new Launcher();
            // The manifest wants EmberCore 10 and EmberHUD 4, while the JSON in the disabled
            // folder records 9 and 4, so only EmberCore is outdated.
            launcher.Manifest("\"EmberCore\": {\"version\": \"10\"}, \"EmberHUD\": {\"version\": \"4\"}");
            launcher.ModFile("EmberCore", "EmberCore/core.txt");
            launcher.ModFile("EmberHUD", "EmberHUD/hud.txt");
            Launcher.Write(Path.Combine(launcher.DisabledDir, Strings.c()), "{\"mods\": {\"EmberCore\": {\"version\": \"9\"}, \"EmberHUD\": {\"version\": \"4\"}}}");
            // Each local.txt marks a local copy: EmberCore's must vanish in favour of the
            // downloaded core.txt, while EmberHUD's must survive and its hud.txt must never be
            // fetched.
            Launcher.Write(Path.Combine(launcher.DisabledDir, "EmberCore", "local.txt"), "9");
            Launcher.Write(Path.Combine(launcher.DisabledDir, "EmberHUD", "local.txt"), "4");
            launcher.Serve();

            launcher.Run(async form =>
            {
                var install = Launcher.Find<Button>(form, Strings.z());
                await Launcher.Until(() => install.Enabled);
                install.PerformClick();
                // Exactly one dialog is awaited, the one asserted after Run.
                await Launcher.Until(() => launcher.Dialogs.Count == 1);
            });

            Assert.Equal(new[] { Strings.bs() }, launcher.Dialogs);
            // The disabled folder must be removed entirely once its mods are back in the mods
            // folder.
            Assert.False(Directory.Exists(launcher.DisabledDir));
            Assert.True(File.Exists(Path.Combine(launcher.ModsDir, "EmberCore", "core.txt")));
            Assert.False(File.Exists(Path.Combine(launcher.ModsDir, "EmberCore", "local.txt")));
            Assert.True(File.Exists(Path.Combine(launcher.ModsDir, "EmberHUD", "local.txt")));
            Assert.False(File.Exists(Path.Combine(launcher.ModsDir, "EmberHUD", "hud.txt")));
            Assert.Equal("10", launcher.Version("EmberCore"));
        }

        [Fact]
        public void InstallReportsAFailureThenThatAllIsUpToDate()
        {
            using var launcher = new Launcher();
            launcher.Manifest("\"QuestTracker\": {\"version\": \"5\"}");
            // Version 5 is already recorded and the folder exists, but Serve has not run before
            // the first click, so that install is expected to end with the Strings.bt() dialog.
            Launcher.Write(launcher.VersionsFile, "{\"mods\": {\"QuestTracker\": {\"version\": \"5\"}}}");
            Directory.CreateDirectory(Path.Combine(launcher.ModsDir, "QuestTracker"));

            launcher.Run(async form =>
            {
                var install = Launcher.Find<Button>(form, Strings.z());
                var log = Launcher.Find<RichTextBox>(form, Strings.Y());
                await Launcher.Until(() => install.Enabled);
                install.PerformClick();
                // Serving and clicking again waits for the first dialog and for the log to be back
                // on the status prefix without the Strings.au() text.
                await Launcher.Until(() => launcher.Dialogs.Count == 1 && log.Text.StartsWith(Strings.BG()) && !log.Text.Contains(Strings.au()));
                launcher.Serve();
                install.PerformClick();
                // With the manifest now served and version 5 already recorded, the second click
                // must give the Strings.be() dialog.
                await Launcher.Until(() => launcher.Dialogs.Count == 2);
            });

            Assert.Equal(new[] { Strings.bt(), Strings.be() }, launcher.Dialogs);
        }

        [Fact]
        public void WithoutTheGameFolderTheUpdateCheckAndInstallGiveTheButtonsBack()
        {
            // With no game folder, both the timed check and the install must still hand the
            // install button back.
            using var launcher = new Launcher(withGame: false);
            launcher.Manifest("\"EmberCore\": {\"version\": \"1\"}");
            launcher.Serve();

            launcher.Run(async form =>
            {
                var install = Launcher.Find<Button>(form, Strings.z());
                await Launcher.Until(() => install.Enabled);
                // The check that updateCheckTimer runs every minute.
                await (Task)typeof(MainForm).GetMethod("CheckModUpdatesAsync", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null);
                await Launcher.Until(() => install.Enabled);
                install.PerformClick();
                // Waiting for the progress bar to be hidden as well ensures the install has fully
                // ended before the single dialog is checked.
                await Launcher.Until(() => install.Enabled && !Launcher.Find<ProgressBar>(form, Strings.Z()).Visible);
            });

            Assert.Equal(new[] { Strings.am() }, launcher.Dialogs);
        }

        [Fact]
        public void TheStatusListsWhatIsPendingWithTheManifestAndTheKnownModsWithoutIt()
        {
            using (var online = new Launcher())
            {
                online.Manifest("\"EmberCore\": {\"version\": \"1\"}, \"EmberHUD\": {\"version\": \"1\"}");
                // EmberCore exists only in the disabled folder, yet the expected status lists both
                // manifest mods as pending, joined with ", ".
                Directory.CreateDirectory(Path.Combine(online.DisabledDir, "EmberCore"));
                online.Serve();
                online.Run(async form =>
                {
                    await Launcher.StatusShown(form);
                    Assert.StartsWith(Strings.BG() + "EmberCore, EmberHUD" + Strings.Bg() + Strings.ba(), Launcher.Find<RichTextBox>(form, Strings.Y()).Text);
                    Assert.True(Launcher.Find<Button>(form, Strings.z()).Enabled);
                    Assert.False(Launcher.Find<Button>(form, Strings.ab()).Enabled);
                });
            }

            using var offline = new Launcher();
            // No Serve call is made here, so the status is built without a manifest, and the
            // install button must still be enabled.
            Directory.CreateDirectory(Path.Combine(offline.ModsDir, Strings.BZ()));
            offline.Run(async form =>
            {
                await Launcher.StatusShown(form);
                Assert.StartsWith(Strings.BG() + Strings.ad() + Strings.Bf() + Strings.Bz() + Strings.Bg(), Launcher.Find<RichTextBox>(form, Strings.Y()).Text);
                Assert.True(Launcher.Find<Button>(form, Strings.z()).Enabled);
            });
        }
    }
}
