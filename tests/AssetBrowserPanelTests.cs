/*
 * Drives AssetBrowserPanel on a shown form over a fresh temporary folder of six files, one of them
 * in a subfolder. Menu commands are run through the list's context menu, and the modal dialogs
 * they open are answered by a WinForms timer from a queue of answers that each test fills before
 * clicking. The timer records every dialog caption it sees, so a test can check which dialogs
 * appeared and in what order. The folder is deleted with everything in it when the test ends.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ValsaRa.Tests
{
    /// <summary>
    /// Tests in the same xUnit collection run one after another, so these forms never run in
    /// parallel with ScrollablePanelTests.
    /// </summary>
    [Collection("WinForms")]
    public class AssetBrowserPanelTests : IDisposable
    {
        /// <summary>
        /// A random name gives each test instance its own folder, so no test sees files made by
        /// another.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly Form form = new Form { Size = new Size(600, 400) };
        private readonly AssetBrowserPanel panel = new AssetBrowserPanel();
        private readonly List<string> dialogs = new List<string>();
        private readonly Queue<(string, string[])> answers = new Queue<(string, string[])>();
        /// <summary>
        /// A WinForms timer raises Tick on the UI thread, and a modal dialog keeps pumping
        /// messages, so ticks still arrive while a menu handler is blocked in ShowDialog.
        /// </summary>
        private readonly System.Windows.Forms.Timer answerTimer = new System.Windows.Forms.Timer { Interval = 100 };
        /// <summary>
        /// Holds the dialog most recently handled, so one that is still closing is not answered a
        /// second time.
        /// </summary>
        private Form answered;

        public AssetBrowserPanelTests()
        {
            Directory.CreateDirectory(Path.Combine(folder, "scripts"));
            // Each file's content is its own relative name, which lets the import test tell the
            // copied file from the old one.
            foreach (var name in new[] { "scripts/Player.cs", "Cube.obj", "Hero.png", "Jump.wav", "Main.json", "Notes.txt" })
                File.WriteAllText(Path.Combine(folder, name), name);
            form.Controls.Add(panel);
            form.Show();
            panel.LoadAssets(folder);
            answerTimer.Tick += AnswerDialog;
            answerTimer.Start();
        }

        public void Dispose()
        {
            answerTimer.Dispose();
            form.Dispose();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Flattens the control tree depth first, so controls nested inside panels or dialogs can
        /// be found.
        /// </summary>
        private static IEnumerable<Control> All(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        private ListView List => panel.Controls.OfType<ListView>().Single();

        private ListViewItem Item(string name) => List.Items.Cast<ListViewItem>().Single(i => i.Text == name);

        /// <summary>
        /// Sorted by name, so comparisons do not depend on the order the panel lists items in.
        /// </summary>
        private string[] Listed => List.Items.Cast<ListViewItem>().Select(i => i.Text).OrderBy(n => n).ToArray();

        /// <summary>
        /// PerformClick runs the handler at once; any dialog it opens blocks here until the timer
        /// answers or closes it.
        /// </summary>
        private void ClickMenu(string text) =>
            List.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == text).PerformClick();

        // Queues the answer to the next modal dialog, given as a person would: each text is typed
        // into its text box (the file dialog's is its empty combo box) and the button clicked, or,
        // with no text, the button is only clicked.
        private void Answer(string button, params string[] texts) => answers.Enqueue((button, texts));

        // Answers each new dialog with the first queued answer and keeps its caption in dialogs.
        private void AnswerDialog(object sender, EventArgs e)
        {
            var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f != answered);
            if (dialog == null) return;
            answered = dialog;
            dialogs.Add(dialog.Text);
            // A dialog that no answer was queued for is closed, so that the test fails, not hangs.
            if (answers.Count == 0)
            {
                dialog.Close();
                return;
            }
            var (button, texts) = answers.Dequeue();
            // The answer runs after this tick, since the timer does not tick again while its tick
            // runs: a dialog that the click opens is then closed too, not left waiting.
            dialog.BeginInvoke((Action)(() =>
            {
                // The button is looked up once, before any text is typed.
                var click = All(dialog).OfType<Button>().Single(b => b.Text == button);
                foreach (var text in texts)
                {
                    // For each text, the first text box or empty combo box is filled and the
                    // button clicked, e.g. for the file dialog a folder path followed by Open,
                    // then a file name followed by Open.
                    All(dialog).First(c => c is TextBox || c is ComboBox && c.Text == "").Text = text;
                    click.PerformClick();
                }
                if (texts.Length == 0)
                    click.PerformClick();
            }));
        }

        [Fact]
        public void ListsEveryFileRecursivelyWithATilePerTypeAndTheFullPath()
        {
            // Player.cs lies in the scripts subfolder but is still listed, with its bare file name
            // as the item text.
            Assert.Equal(new[] { "Cube.obj", "Hero.png", "Jump.wav", "Main.json", "Notes.txt", "Player.cs" }, Listed);
            Assert.Equal(Path.Combine(folder, "scripts", "Player.cs"), Item("Player.cs").Tag);
            // Pixel (1,1) of each item's tile image; six different colours are expected for the
            // six extensions.
            var tileColours = List.Items.Cast<ListViewItem>()
                .Select(i => ((Bitmap)List.LargeImageList.Images[i.ImageIndex]).GetPixel(1, 1));
            Assert.Equal(6, tileColours.Distinct().Count());
        }

        [Fact]
        public void ListIsNotCoveredByTheHeaderOrFilter()
        {
            // Every other child of the panel must lie outside the list's bounds.
            foreach (Control other in panel.Controls)
                if (other != List)
                    Assert.False(List.Bounds.IntersectsWith(other.Bounds), other + " covers the list");
        }

        [Fact]
        public void RefreshRereadsTheDiskAndAMissingFolderKeepsTheList()
        {
            File.WriteAllText(Path.Combine(folder, "Enemy.cs"), "");
            panel.Refresh();
            Assert.Contains("Enemy.cs", Listed);

            // Six original files plus Enemy.cs give 7 items, which loading a missing folder must
            // leave in place.
            panel.LoadAssets(Path.Combine(folder, "missing"));
            Assert.Equal(7, List.Items.Count);
        }

        [Fact]
        public void SearchMatchesNamesIgnoringCaseAndNeverTheHint()
        {
            var searchBox = All(panel).OfType<TextBox>().Single();
            // Focus moves to the list so that the search box is empty and unfocused, the case in
            // which its hint label is shown.
            List.Focus();
            Assert.Equal("", searchBox.Text);
            Assert.True(searchBox.Controls[0].Visible);
            Assert.Equal("Search assets...", searchBox.Controls[0].Text);

            // Setting Text fires TextChanged, which hides the hint; "PLAY" still matches Player.cs
            // because case is ignored.
            searchBox.Text = "PLAY";
            Assert.Equal(new[] { "Player.cs" }, Listed);
            Assert.False(searchBox.Controls[0].Visible);
        }

        [Fact]
        public void TypeFilterKeepsOnlyTheExtensionsOfItsEntry()
        {
            var filter = All(panel).OfType<ComboBox>().Single();
            var expected = new[] { "Player.cs", "Cube.obj", "Hero.png", "Jump.wav", "Main.json" };
            // Entries 1 to 5 each keep exactly one file, in the order cs, obj, png, wav, json, so
            // Notes.txt matches none of them.
            for (int i = 0; i < expected.Length; i++)
            {
                filter.SelectedIndex = i + 1;
                Assert.Equal(new[] { expected[i] }, Listed);
            }
            filter.SelectedIndex = 0;
            Assert.Equal(6, List.Items.Count);
        }

        [Fact]
        public void SelectingAndDoubleClickingPassTheFullPath()
        {
            string selected = null, doubleClicked = null;
            panel.AssetSelected += (s, path) => selected = path;
            panel.AssetDoubleClicked += (s, path) => doubleClicked = path;

            Item("Main.json").Selected = true;
            // A real double-click needs mouse input, so the protected OnDoubleClick is called
            // through reflection instead.
            typeof(Control).GetMethod("OnDoubleClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(List, new object[] { EventArgs.Empty });

            Assert.Equal(Path.Combine(folder, "Main.json"), selected);
            Assert.Equal(selected, doubleClicked);
        }

        [Fact]
        public void ImportCopiesIntoAssetsOverwriting()
        {
            var source = Path.Combine(folder, "scripts", "Player.cs");
            Directory.CreateDirectory(Path.Combine(folder, "assets"));
            File.WriteAllText(Path.Combine(folder, "assets", "Player.cs"), "old");

            // The folder is opened first: Mono's file dialog starts in the folder it last showed, and
            // where that is gone, in a Desktop that refuses a typed full path but opens a folder.
            Answer("Open", Path.GetDirectoryName(source), "Player.cs");
            ClickMenu("Import Asset...");

            Assert.Equal("scripts/Player.cs", File.ReadAllText(Path.Combine(folder, "assets", "Player.cs")));
            // The list is recursive, so both the scripts copy and the assets copy appear.
            Assert.Equal(2, List.Items.Cast<ListViewItem>().Count(i => i.Text == "Player.cs"));
        }

        [Fact]
        public void CreateFolderMakesTheNamedFolderAndCancelNone()
        {
            Answer("OK", "levels");
            ClickMenu("Create Folder");
            Assert.True(Directory.Exists(Path.Combine(folder, "levels")));

            Answer("Cancel");
            ClickMenu("Create Folder");
            // The folder count is two because the folder holds scripts and levels; Cancel created
            // nothing.
            Assert.Equal(2, Directory.GetDirectories(folder).Length);
        }

        [Fact]
        public void DeleteRemovesTheFileOnlyAfterYes()
        {
            var path = Path.Combine(folder, "Cube.obj");
            Item("Cube.obj").Selected = true;

            Answer("No");
            ClickMenu("Delete");
            Assert.True(File.Exists(path));

            Answer("Yes");
            ClickMenu("Delete");
            Assert.False(File.Exists(path));
            Assert.DoesNotContain("Cube.obj", Listed);
        }

        [Fact]
        public void RenameMovesTheFileAnUnchangedNameDoesNothingAndAClashShowsTheError()
        {
            // The Rename dialog is opened three times, and the error for the clashing name shows
            // up as a fourth dialog.
            Item("Cube.obj").Selected = true;
            Answer("OK"); // the name left as it was
            ClickMenu("Rename");
            Answer("OK", "Box.obj");
            ClickMenu("Rename");
            Assert.True(File.Exists(Path.Combine(folder, "Box.obj")));
            Assert.Contains("Box.obj", Listed);

            Item("Box.obj").Selected = true;
            Answer("OK", "Main.json");
            Answer("OK");
            ClickMenu("Rename");
            // The clashing rename opens an Error dialog, which the second queued OK answers.
            Assert.Equal(new[] { "Rename", "Rename", "Rename", "Error" }, dialogs);
            Assert.True(File.Exists(Path.Combine(folder, "Box.obj")));
        }

        [Fact]
        public void ShowInExplorerRunsExplorerSelectingTheFile()
        {
            var bin = Path.Combine(folder, "bin");
            var record = Path.Combine(folder, "explorer-args");
            Directory.CreateDirectory(bin);
            // A shell script named explorer.exe writes its arguments to the record file; putting
            // its folder first on PATH makes it run in place of any other explorer.
            File.WriteAllText(Path.Combine(bin, "explorer.exe"), $"#!/bin/sh\necho \"$@\" > \"{record}\"\n");
            System.Diagnostics.Process.Start("chmod", $"+x \"{bin}/explorer.exe\"").WaitForExit();
            var path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + path);
            try
            {
                Item("Hero.png").Selected = true;
                ClickMenu("Show in Explorer");
                // The process runs on its own, so the test waits up to 50 × 100 ms = 5 s for the
                // record to be written.
                for (int i = 0; i < 50 && !(File.Exists(record) && new FileInfo(record).Length > 0); i++) Thread.Sleep(100);
                // The trailing newline comes from echo.
                Assert.Equal($"/select,{Path.Combine(folder, "Hero.png")}\n", File.ReadAllText(record));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }
    }
}
