/*
 * Checks the ImageOverlayForm windows that MainForm owns. There must be four, all visible, and the
 * one sized 200 by 40 must be centred horizontally 300 pixels below the form's top. Each overlay
 * keeps its offset when the form moves, and all of them hide once the form is minimized.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ca;
using Xunit;

namespace SolraVan.Tests
{
    public class WindowTests
    {
        [Fact]
        public void TheOverlaysStandAroundTheWindowFollowItAndHideWhenItIsMinimized()
        {
            using var launcher = new Launcher();

            launcher.Run(async form =>
            {
                var overlays = form.OwnedForms.OfType<ImageOverlayForm>().ToList();
                Assert.Equal(4, overlays.Count);
                Assert.All(overlays, overlay => Assert.True(overlay.Visible));
                var discord = overlays.Single(overlay => overlay.ClientSize == new Size(200, 40));
                // For example, a form with Left 100 and Width 600 puts this overlay at X 100 +
                // (600 - 200) / 2 = 300.
                Assert.Equal(new Point(form.Left + (form.Width - 200) / 2, form.Top + 300), discord.Location);
                Assert.NotNull(Launcher.Find<PictureBox>(form, Strings.W()).Image);

                var offsets = overlays.Select(overlay => (Size)overlay.Location - (Size)form.Location).ToList();
                // Offsets are taken before the move and compared after it, so each overlay must
                // shift by the same (30, 20).
                form.Location += new Size(30, 20);
                Assert.Equal(offsets, overlays.Select(overlay => (Size)overlay.Location - (Size)form.Location));

                // Xvfb's window manager minimizes the window once it manages it
                await Launcher.Until(() =>
                {
                    // Setting the state again on every poll retries until all four overlays report
                    // that they are not visible.
                    form.WindowState = FormWindowState.Minimized;
                    return overlays.All(overlay => !overlay.Visible);
                });
            });
        }
    }
}
