/*
 * Checks a start with the game folder present: a JSON file written into the game folder is gone
 * after Run, and launcher.VersionsFile holds the same text, while the two labels show the expected
 * texts.
 */
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using ca;
using Xunit;

namespace SolraVan.Tests
{
    public class StartTests
    {
        [Fact]
        public void FindsTheGameThroughSteamAndMovesTheVersionsFileIntoTheModsFolder()
        {
            using var launcher = new Launcher();
            Launcher.Write(Path.Combine(launcher.GameDir, Strings.c()), "{\"mods\": {}}");

            launcher.Run(form =>
            {
                Assert.Equal(Strings.A(), Launcher.Find<Label>(form, Strings.u()).Text);
                Assert.StartsWith(Strings.a(), Launcher.Find<Label>(form, Strings.T()).Text);
                return Task.CompletedTask;
            });

            // The exact text written before Run must come back unchanged, so the file is moved as
            // is and not rewritten.
            Assert.False(File.Exists(Path.Combine(launcher.GameDir, Strings.c())));
            Assert.Equal("{\"mods\": {}}", File.ReadAllText(launcher.VersionsFile));
        }
    }
}
