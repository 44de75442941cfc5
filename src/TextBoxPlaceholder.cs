using System.Drawing;
using System.Windows.Forms;

namespace ValsaRa
{
    /// <summary>
    /// PlaceholderText for the TextBox of .NET Framework and Mono, which lack it: a grey Label
    /// inside the box shows the hint while the box is empty and not focused, so the hint is never
    /// part of Text.
    /// </summary>
    public static class TextBoxPlaceholder
    {
        private const string HintName = "PlaceholderText";

        extension(TextBox box)
        {
            public string PlaceholderText
            {
                get => box.Controls[HintName]?.Text;
                set
                {
                    var hint = box.Controls[HintName];
                    if (hint == null)
                    {
                        hint = new Label
                        {
                            Name = HintName,
                            Dock = DockStyle.Fill,
                            ForeColor = Color.Gray,
                            BackColor = box.BackColor,
                            Font = box.Font,
                            Cursor = Cursors.IBeam
                        };
                        hint.Click += (s, e) => box.Focus();
                        box.TextChanged += (s, e) => hint.Visible = box.TextLength == 0 && !box.Focused;
                        box.GotFocus += (s, e) => hint.Visible = false;
                        box.LostFocus += (s, e) => hint.Visible = box.TextLength == 0;
                        box.Controls.Add(hint);
                    }
                    hint.Text = value;
                }
            }
        }
    }
}
