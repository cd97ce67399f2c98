using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ca;
using Xunit;

namespace SolraVan.Tests
{
    public class GameTests
    {
        [Fact]
        public void PlayStartsTheGameInItsFolderWithItsLaunchArguments()
        {
            using var launcher = new Launcher();
            var launched = Path.Combine(launcher.GameDir, "launched.txt");

            launcher.Run(async form =>
            {
                // Play is pressed only after the start's status check has shown.
                await Launcher.StatusShown(form);
                Launcher.Find<Button>(form, Strings.aa()).PerformClick();
                // The stub game writes its working folder and its arguments, one per line. Waiting
                // for both lines keeps the read below from meeting a half-written file.
                await Launcher.Until(() => File.Exists(launched) && File.ReadAllLines(launched).Length == 2);
                // The start's update check may log after it.
                Assert.Matches(new Regex(@"\[\d\d:\d\d:\d\d\] " + Regex.Escape(Strings.aO()) + "$", RegexOptions.Multiline), Launcher.Find<RichTextBox>(form, Strings.Y()).Text);
            });

            Assert.Equal(new[] { launcher.GameDir, Strings.an() }, File.ReadAllLines(launched));
            Assert.Empty(launcher.Dialogs);
        }

        [Fact]
        public void PlayWarnsWhenTheGameIsMissing()
        {
            // No exe is copied, so Play must show the am() dialog.
            using var launcher = new Launcher(withGame: false);

            launcher.Run(async form =>
            {
                Launcher.Find<Button>(form, Strings.aa()).PerformClick();
                await Launcher.Until(() => launcher.Dialogs.Count == 1);
            });

            Assert.Equal(new[] { Strings.am() }, launcher.Dialogs);
        }

        [Fact]
        public void DisableModsMovesTheModsFolderAsideAfterYes()
        {
            using var launcher = new Launcher();
            foreach (var mod in new[] { Strings.ad(), Strings.BZ(), Strings.Bz() }) Launcher.Write(Path.Combine(launcher.ModsDir, mod, "mod.txt"), mod);
            // This answers the confirmation; the result dialog after it gets the default OK, hence
            // two titles.
            launcher.Answers.Enqueue("Yes");

            launcher.Run(async form =>
            {
                var disable = Launcher.Find<Button>(form, Strings.ab());
                // PerformClick does nothing while the button is disabled.
                await Launcher.Until(() => disable.Enabled);
                disable.PerformClick();
                await Launcher.Until(() => launcher.Dialogs.Count == 2);
            });

            Assert.Equal(new[] { Strings.aR(), Strings.aT() }, launcher.Dialogs);
            Assert.False(Directory.Exists(launcher.ModsDir));
            Assert.True(File.Exists(Path.Combine(launcher.DisabledDir, Strings.BZ(), "mod.txt")));
        }

        [Fact]
        public void DisableModsSaysSoWhenThereIsNoModsFolder()
        {
            using var launcher = new Launcher();
            foreach (var mod in new[] { Strings.ad(), Strings.BZ(), Strings.Bz() }) Directory.CreateDirectory(Path.Combine(launcher.ModsDir, mod));

            launcher.Run(async form =>
            {
                var disable = Launcher.Find<Button>(form, Strings.ab());
                await Launcher.Until(() => disable.Enabled);
                // The folder is deleted only once the button is enabled, so the click itself finds
                // no Mods folder.
                Directory.Delete(launcher.ModsDir, true);
                disable.PerformClick();
                await Launcher.Until(() => launcher.Dialogs.Count == 1);
            });

            Assert.Equal(new[] { Strings.aC() }, launcher.Dialogs);
            Assert.False(Directory.Exists(launcher.DisabledDir));
        }
    }
}
