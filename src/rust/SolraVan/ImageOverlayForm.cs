using System.Drawing;
using System.Windows.Forms;

namespace SolraVan
{
    // A borderless form owned by MainForm that shows one image around the launcher's window.
    public class ImageOverlayForm : Form
    {
        public void UpdateImage(Image image, Size size)
        {
            BackgroundImage = image;
            BackgroundImageLayout = ImageLayout.Stretch;
            ClientSize = size;
        }
    }
}
