/*
 * Panel for property sections that scrolls only vertically and draws a one-pixel grey border.
 * ResizeRedraw and the Invalidate in OnResize repaint the whole surface after each resize, so the
 * border follows the new edges.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ValsaRa
{
    // Custom panel that properly handles scrolling for property sections
    public class ScrollablePanel : System.Windows.Forms.Panel
    {
        public ScrollablePanel()
        {
            this.AutoScroll = true;
            this.HorizontalScroll.Enabled = false;
            this.HorizontalScroll.Visible = false;
            this.VerticalScroll.Enabled = true;
            this.VerticalScroll.Visible = true;
            this.ResizeRedraw = true;
            this.BackColor = Color.FromArgb(30, 30, 30);
        }

        protected override void OnResize(System.EventArgs eventargs)
        {
            base.OnResize(eventargs);
            this.Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (Pen pen = new Pen(Color.FromArgb(60, 60, 60), 1))
            {
                // Width - 1 and Height - 1 put the right and bottom lines on the last visible
                // pixels.
                e.Graphics.DrawRectangle(pen, 0, 0, this.Width - 1, this.Height - 1);
            }
        }
    }
}
