using System.Drawing;
using System.Windows.Forms;
using ca;
using Xunit;

namespace SolraVan.Tests
{
    public class LogTests
    {
        [Fact]
        public void TheScrollBarRangeFollowsTheLogLines()
        {
            using var launcher = new Launcher();

            launcher.Run(async form =>
            {
                await Launcher.StatusShown(form);
                var play = Launcher.Find<Button>(form, Strings.aa());
                for (var i = 0; i < 20; i++) play.PerformClick();
                var log = Launcher.Find<RichTextBox>(form, Strings.Y());
                var bar = Launcher.Find<DarkVScrollBar>(form, Strings.X());
                // Maximum is the index of the last log line, and LargeChange is the number of
                // whole lines that fit in the box's client height.
                Assert.Equal(log.Lines.Length - 1, bar.Maximum);
                Assert.Equal(log.ClientSize.Height / log.Font.Height, bar.LargeChange);
            });
        }

        [Fact]
        public void TheScrollBarHoldsItsValueInRangeAndRaisesValueChangedOnlyForTheUsersMoves()
        {
            using var bar = new ScrollBarProbe { Minimum = 0, Maximum = 99, LargeChange = 10, SmallChange = 1, Size = new Size(8, 100) };
            var raised = 0;
            bar.ValueChanged += (s, e) => raised++;

            // With Maximum 99 and LargeChange 10 the highest reachable value is 99 - 10 + 1 = 90,
            // so 500 is clamped to 90. Setting the value from code must not raise ValueChanged.
            bar.SetValue(500, false);
            Assert.Equal(90, bar.Value);
            bar.SetValue(-5, false);
            Assert.Equal(0, bar.Value);
            Assert.Equal(0, raised);

            bar.Drag(5, 50);
            Assert.Equal((48, 1), (bar.Value, raised));

            // Y 2 lies above the thumb, so the click pages up by LargeChange: 48 - 10 = 38.
            bar.ClickTrack(2);
            Assert.Equal((38, 2), (bar.Value, raised));

            // One wheel notch down moves by SmallChange: 38 + 1 = 39.
            bar.Wheel(-120);
            Assert.Equal((39, 3), (bar.Value, raised));
        }

        private class ScrollBarProbe : DarkVScrollBar
        {
            public void Drag(int fromY, int toY)
            {
                OnMouseDown(At(fromY));
                OnMouseMove(At(toY));
                OnMouseUp(At(toY));
            }

            public void ClickTrack(int y)
            {
                OnMouseDown(At(y));
                OnMouseUp(At(y));
            }

            public void Wheel(int delta) => OnMouseWheel(new MouseEventArgs(MouseButtons.None, 0, 4, 50, delta));

            /// <summary>
            /// X 4 is the middle of the 8-pixel-wide bar.
            /// </summary>
            private static MouseEventArgs At(int y) => new MouseEventArgs(MouseButtons.Left, 1, 4, y, 0);
        }
    }
}
