/*
 * Lists the files under a project folder as a grid of generated icons, filtered by a name search
 * and a type choice, and lets the user import, create, delete, rename and reveal entries.
 * LoadAssets stores the root path. Typing in the search box, changing the filter and each
 * successful file operation all go through RefreshAssets, which rescans the whole tree and
 * rebuilds the ListView items and the ImageList together. Each item stores its full file path in
 * Tag, and the selection and double-click handlers pass that path out through AssetSelected and
 * AssetDoubleClicked. Until LoadAssets is given an existing folder, refreshing does nothing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace ValsaRa
{
    public class AssetBrowserPanel : Panel
    {
        /// <summary>
        /// Each item's ImageIndex is its position in imageList, so the two must be rebuilt
        /// together.
        /// </summary>
        private ListView assetListView;
        private ComboBox filterComboBox;
        private TextBox searchBox;
        /// <summary>
        /// Root of the scan; null until LoadAssets is called.
        /// </summary>
        private string currentPath;
        private ImageList imageList;

        /// <summary>
        /// Both events carry the full path taken from the item's Tag.
        /// </summary>
        public event EventHandler<string> AssetDoubleClicked;
        public event EventHandler<string> AssetSelected;

        public AssetBrowserPanel()
        {
            this.Dock = DockStyle.Fill;
            this.BackColor = Color.FromArgb(37, 37, 38);
            SetupUI();
        }

        private void SetupUI()
        {
            // Header
            var headerPanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 70,
                BackColor = Color.FromArgb(45, 45, 48),
                Padding = new Padding(10)
            };

            var headerLabel = new Label
            {
                Text = "📁 Assets",
                Font = new Font("Segoe UI", 12, FontStyle.Bold),
                ForeColor = Color.White,
                Dock = DockStyle.Top,
                Height = 30
            };
            headerPanel.Controls.Add(headerLabel);

            searchBox = new TextBox
            {
                Dock = DockStyle.Top,
                BackColor = Color.FromArgb(51, 51, 55),
                ForeColor = Color.White,
                BorderStyle = BorderStyle.FixedSingle,
                Font = new Font("Segoe UI", 9)
            };
            // Every keystroke runs a full recursive rescan of the project folder.
            searchBox.TextChanged += SearchBox_TextChanged;
            searchBox.PlaceholderText = "Search assets...";

            headerPanel.Controls.Add(searchBox);
            // Docked controls are laid out in reverse order of adding, so the list, added last with
            // Fill, is brought to the front to be laid out last and take the space left under the
            // header and filter panels.
            this.Controls.Add(headerPanel);

            // Filter
            var filterPanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 35,
                BackColor = Color.FromArgb(37, 37, 38),
                Padding = new Padding(5)
            };

            filterComboBox = new ComboBox
            {
                Dock = DockStyle.Fill,
                BackColor = Color.FromArgb(51, 51, 55),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                DropDownStyle = ComboBoxStyle.DropDownList
            };
            filterComboBox.Items.AddRange(new object[] {
                "All Assets",
                "Scripts (.cs)",
                "Models (.obj, .fbx)",
                "Textures (.png, .jpg)",
                "Audio (.wav, .mp3)",
                "Scenes (.json)"
            });
            // Set before the handler is attached, so choosing the initial filter does not trigger
            // a refresh.
            filterComboBox.SelectedIndex = 0;
            filterComboBox.SelectedIndexChanged += FilterComboBox_SelectedIndexChanged;

            filterPanel.Controls.Add(filterComboBox);
            this.Controls.Add(filterPanel);

            // Asset List
            imageList = new ImageList
            {
                ImageSize = new Size(64, 64),
                ColorDepth = ColorDepth.Depth32Bit
            };

            // Large icons use the 64x64 images that GetFileIcon generates.
            assetListView = new ListView
            {
                Dock = DockStyle.Fill,
                BackColor = Color.FromArgb(37, 37, 38),
                ForeColor = Color.White,
                View = View.LargeIcon,
                LargeImageList = imageList,
                MultiSelect = false,
                BorderStyle = BorderStyle.None
            };

            assetListView.DoubleClick += AssetListView_DoubleClick;
            assetListView.SelectedIndexChanged += AssetListView_SelectedIndexChanged;

            this.Controls.Add(assetListView);
            assetListView.BringToFront();

            // Context Menu
            var contextMenu = new ContextMenuStrip
            {
                BackColor = Color.FromArgb(45, 45, 48),
                ForeColor = Color.White
            };

            // Items.Add(string) returns the new item, so its Click handler can be attached in the
            // same statement.
            contextMenu.Items.Add("Import Asset...").Click += ImportAsset_Click;
            contextMenu.Items.Add("Create Folder").Click += CreateFolder_Click;
            contextMenu.Items.Add(new ToolStripSeparator());
            contextMenu.Items.Add("Delete").Click += DeleteAsset_Click;
            contextMenu.Items.Add("Rename").Click += RenameAsset_Click;
            contextMenu.Items.Add(new ToolStripSeparator());
            contextMenu.Items.Add("Show in Explorer").Click += ShowInExplorer_Click;

            // Delete, Rename and Show in Explorer act on the first selected item and do nothing
            // without a selection; Import and Create Folder work from currentPath.
            assetListView.ContextMenuStrip = contextMenu;
        }

        public void LoadAssets(string projectPath)
        {
            currentPath = projectPath;
            RefreshAssets();
        }

        private void RefreshAssets()
        {
            // Returning here leaves the existing list in place, so a root folder that has been
            // removed keeps showing its old entries.
            if (string.IsNullOrEmpty(currentPath) || !Directory.Exists(currentPath))
                return;

            // Both are cleared together to keep ImageIndex values aligned with image positions.
            assetListView.Items.Clear();
            imageList.Images.Clear();

            try
            {
                // Only files are returned, from every subfolder, so a newly created empty folder
                // does not appear in the list.
                var files = Directory.GetFiles(currentPath, "*.*", SearchOption.AllDirectories);
                var filter = filterComboBox.SelectedItem?.ToString() ?? "All Assets";
                // Lowercasing both sides makes the search case-insensitive.
                var searchTerm = searchBox.Text.ToLower();

                var filteredFiles = files.Where(file =>
                {
                    var name = Path.GetFileName(file).ToLower();
                    var ext = Path.GetExtension(file).ToLower();

                    // Search filter
                    if (!string.IsNullOrWhiteSpace(searchTerm) && !name.Contains(searchTerm))
                        return false;

                    // Type filter
                    if (filter == "Scripts (.cs)" && ext != ".cs") return false;
                    // Filters match on the label's prefix, and each accepts more extensions than
                    // its label names, so "scene.gltf" passes the Models filter.
                    if (filter.StartsWith("Models") && !new[] { ".obj", ".fbx", ".stl", ".gltf" }.Contains(ext)) return false;
                    if (filter.StartsWith("Textures") && !new[] { ".png", ".jpg", ".jpeg", ".bmp" }.Contains(ext)) return false;
                    if (filter.StartsWith("Audio") && !new[] { ".wav", ".mp3", ".ogg" }.Contains(ext)) return false;
                    if (filter.StartsWith("Scenes") && ext != ".json") return false;

                    return true;
                }).ToList();

                // Counts the images added so far, so each new item points at the icon added just
                // before it.
                int index = 0;
                foreach (var file in filteredFiles)
                {
                    var fileName = Path.GetFileName(file);
                    var extension = Path.GetExtension(file).ToLower();

                    // Create icon based on file type
                    var icon = GetFileIcon(extension);
                    imageList.Images.Add(icon);
                    // Once its handle exists the image list keeps its own copy; before that it
                    // holds this bitmap until the handle is made.
                    if (imageList.HandleCreated) icon.Dispose();

                    var item = new ListViewItem
                    {
                        Text = fileName,
                        ImageIndex = index,
                        Tag = file,
                        ToolTipText = file
                    };

                    assetListView.Items.Add(item);
                    index++;
                }
            }
            catch (Exception ex)
            {
                // If GetFiles fails on any subfolder, it throws before any item is added, so the
                // list stays empty after this message.
                MessageBox.Show($"Error loading assets: {ex.Message}", "Asset Browser Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Returns a new 64x64 bitmap that the caller owns. The bitmap is filled with a colour for
        /// the file type, darkened by a translucent black layer, and labelled with the extension.
        /// Example: ".fbx" gives a green tile reading "FBX"; an empty extension gives a grey tile
        /// with no text.
        /// </summary>
        private Image GetFileIcon(string extension)
        {
            // Create simple colored icons for different file types
            var bmp = new Bitmap(64, 64);
            using (var g = Graphics.FromImage(bmp))
            {
                Color color = extension switch
                {
                    ".cs" => Color.FromArgb(0, 180, 240),      // Code - Blue
                    ".json" => Color.FromArgb(255, 200, 87),    // Scene - Orange
                    ".obj" or ".fbx" or ".stl" or ".gltf" => Color.FromArgb(120, 200, 120), // Model - Green
                    ".png" or ".jpg" or ".jpeg" or ".bmp" => Color.FromArgb(200, 120, 200), // Texture - Purple
                    ".wav" or ".mp3" or ".ogg" => Color.FromArgb(255, 120, 80), // Audio - Red
                    _ => Color.FromArgb(150, 150, 150) // Other - Gray
                };

                g.Clear(color);
                // Alpha 100 of 255 black darkens the base colour so the white text stays readable.
                using (var shade = new SolidBrush(Color.FromArgb(100, 0, 0, 0)))
                    g.FillRectangle(shade, 0, 0, 64, 64);

                // Add extension text
                var extText = extension.TrimStart('.').ToUpper();
                using (var font = new Font("Segoe UI", 10, FontStyle.Bold))
                {
                    var size = g.MeasureString(extText, font);
                    // Centres the text by splitting the leftover space evenly; text wider than 64
                    // pixels gets a negative offset and is clipped at both sides.
                    g.DrawString(extText, font, Brushes.White,
                        (64 - size.Width) / 2, (64 - size.Height) / 2);
                }
            }
            return bmp;
        }

        private void AssetListView_DoubleClick(object sender, EventArgs e)
        {
            if (assetListView.SelectedItems.Count > 0)
            {
                var filePath = assetListView.SelectedItems[0].Tag as string;
                AssetDoubleClicked?.Invoke(this, filePath);
            }
        }

        /// <summary>
        /// This event also fires when the selection is cleared; the count check sends AssetSelected
        /// only when an item is selected.
        /// </summary>
        private void AssetListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (assetListView.SelectedItems.Count > 0)
            {
                var filePath = assetListView.SelectedItems[0].Tag as string;
                AssetSelected?.Invoke(this, filePath);
            }
        }

        private void SearchBox_TextChanged(object sender, EventArgs e)
        {
            RefreshAssets();
        }

        private void FilterComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            RefreshAssets();
        }

        private void ImportAsset_Click(object sender, EventArgs e)
        {
            using (var ofd = new OpenFileDialog())
            {
                // Each label|pattern pair is one entry in the dialog's file type list; "All Files"
                // is listed first.
                ofd.Filter = "All Files (*.*)|*.*|C# Scripts (*.cs)|*.cs|3D Models (*.obj;*.fbx)|*.obj;*.fbx|Textures (*.png;*.jpg)|*.png;*.jpg";
                ofd.Multiselect = true;

                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    foreach (var file in ofd.FileNames)
                    {
                        try
                        {
                            var fileName = Path.GetFileName(file);
                            // Imports are copied flat into an "assets" folder under the root, and
                            // overwrite is true, so a file with the same name is replaced without
                            // asking.
                            var destPath = Path.Combine(currentPath, "assets", fileName);
                            Directory.CreateDirectory(Path.GetDirectoryName(destPath));
                            File.Copy(file, destPath, true);
                        }
                        catch (Exception ex)
                        {
                            // Each failed file is reported on its own, and the remaining files are
                            // still copied.
                            MessageBox.Show($"Failed to import {file}: {ex.Message}", "Import Error",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    // One rescan after all copies rather than one per file.
                    RefreshAssets();
                }
            }
        }

        private void CreateFolder_Click(object sender, EventArgs e)
        {
            // InputBox returns an empty string on Cancel, which the blank check below treats as no
            // action.
            var folderName = Microsoft.VisualBasic.Interaction.InputBox(
                "Enter folder name:", "New Folder", "NewFolder");

            if (!string.IsNullOrWhiteSpace(folderName))
            {
                try
                {
                    // The folder is always created under the root, not under the selected item's
                    // folder.
                    var path = Path.Combine(currentPath, folderName);
                    Directory.CreateDirectory(path);
                    RefreshAssets();
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Failed to create folder: {ex.Message}", "Error",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void DeleteAsset_Click(object sender, EventArgs e)
        {
            if (assetListView.SelectedItems.Count > 0)
            {
                var filePath = assetListView.SelectedItems[0].Tag as string;
                var result = MessageBox.Show(
                    $"Delete {Path.GetFileName(filePath)}?",
                    "Confirm Delete",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Warning);

                if (result == DialogResult.Yes)
                {
                    try
                    {
                        // Only files can be deleted here, since the list never holds folders.
                        File.Delete(filePath);
                        RefreshAssets();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"Failed to delete: {ex.Message}", "Error",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        private void RenameAsset_Click(object sender, EventArgs e)
        {
            if (assetListView.SelectedItems.Count > 0)
            {
                var oldPath = assetListView.SelectedItems[0].Tag as string;
                var oldName = Path.GetFileName(oldPath);

                var newName = Microsoft.VisualBasic.Interaction.InputBox(
                    "Enter new name:", "Rename", oldName);

                // Cancel, a blank name or an unchanged name leaves the file alone.
                if (!string.IsNullOrWhiteSpace(newName) && newName != oldName)
                {
                    try
                    {
                        // The file stays in its own folder. If a file with the new name already
                        // exists, File.Move throws, and that error is shown below.
                        var newPath = Path.Combine(Path.GetDirectoryName(oldPath), newName);
                        File.Move(oldPath, newPath);
                        RefreshAssets();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"Failed to rename: {ex.Message}", "Error",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        private void ShowInExplorer_Click(object sender, EventArgs e)
        {
            if (assetListView.SelectedItems.Count > 0)
            {
                var filePath = assetListView.SelectedItems[0].Tag as string;
                // The /select switch opens the containing folder with the file highlighted; the
                // quotes keep paths with spaces intact.
                System.Diagnostics.Process.Start("explorer.exe", $"/select,\"{filePath}\"");
            }
        }

        /// <summary>
        /// Not an override, so a call through a Control or Panel reference runs the base repaint
        /// instead of this rescan.
        /// </summary>
        public void Refresh()
        {
            RefreshAssets();
        }
    }
}
