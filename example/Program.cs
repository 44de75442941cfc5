using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace ValsaRa.Example
{
    // Shows the library's two controls as an editor would: the assets of the folder named by the
    // first argument (else the current directory), and beside them the selected asset's path and,
    // for a text asset, its text. Double-clicked paths are printed to the console.
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            var browser = new AssetBrowserPanel();
            var details = new ScrollablePanel { Dock = DockStyle.Right, Width = 420 };
            var text = new Label { AutoSize = true, MaximumSize = new Size(390, 0), ForeColor = Color.White };
            details.Controls.Add(text);

            browser.AssetSelected += (s, path) =>
            {
                var content = File.ReadAllText(path);
                text.Text = content.Contains("\0") ? path : path + "\n\n" + content;
            };
            browser.AssetDoubleClicked += (s, path) => Console.WriteLine(path);

            var form = new Form { Text = "Assets", Size = new Size(960, 600) };
            form.Controls.Add(browser);
            form.Controls.Add(details);
            browser.LoadAssets(args.Length > 0 ? args[0] : Environment.CurrentDirectory);
            Application.Run(form);
        }
    }
}
