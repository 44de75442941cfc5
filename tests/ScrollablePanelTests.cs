/*
 * Shows a ScrollablePanel holding a label far taller than itself and checks its scroll bars, its
 * scroll offset and the colours of its edge and its inside.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace ValsaRa.Tests
{
    [Collection("WinForms")]
    public class ScrollablePanelTests
    {
        [Fact]
        public void TallContentScrollsVerticallyInsideAOnePixelBorder()
        {
            using (var form = new Form { Size = new Size(300, 300) })
            {
                var panel = new ScrollablePanel { Dock = DockStyle.Fill };
                var tall = new Label { Size = new Size(100, 1000) };
                panel.Controls.Add(tall);
                form.Controls.Add(panel);
                form.Show();

                // The 1000 px label is taller than the 300 px form, but 100 px is narrow enough
                // for no horizontal bar.
                Assert.True(panel.VerticalScroll.Visible);
                Assert.False(panel.HorizontalScroll.Visible);
                panel.AutoScrollPosition = new Point(0, 400);
                // Scrolling down by 400 moves the content up by the same amount.
                Assert.Equal(-400, tall.Top);

                using (var image = new Bitmap(panel.Width, panel.Height))
                {
                    panel.DrawToBitmap(image, new Rectangle(Point.Empty, panel.Size));
                    // Column 0 must be the border colour and column 1 already the background, so
                    // the border is one pixel wide.
                    Assert.Equal(Color.FromArgb(60, 60, 60).ToArgb(), image.GetPixel(0, panel.Height / 2).ToArgb());
                    Assert.Equal(Color.FromArgb(30, 30, 30).ToArgb(), image.GetPixel(1, panel.Height / 2).ToArgb());
                }
            }
        }
    }
}
