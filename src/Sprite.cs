/*
 * Sprite node holding an image with its tint, flip, centering and optional source-region settings,
 * and giving the local rectangle it covers. The image comes from LoadTexture, from SetTexture, or
 * from _Ready when only TexturePath is set. Duplicate copies every setting and gives the copy its
 * own clone of the image.
 */
using System;
using System.Drawing;

namespace ValsaRa
{
    public class Sprite : Node2D
    {
        public string TexturePath { get; set; }
        public Image Texture { get; private set; }
        public Color Modulate { get; set; }
        public bool FlipH { get; set; }
        public bool FlipV { get; set; }
        public bool Centered { get; set; }
        public Rectangle Region { get; set; }
        public bool UseRegion { get; set; }

        public Sprite()
        {
            Modulate = Color.White;
            FlipH = false;
            FlipV = false;
            Centered = true;
            UseRegion = false;
            Region = Rectangle.Empty;
        }

        public void LoadTexture(string path)
        {
            try
            {
                if (System.IO.File.Exists(path))
                {
                    // Image.FromFile keeps the file locked while the Image lives, so the image it
                    // replaces is disposed; a missing or unreadable file leaves Texture and
                    // TexturePath unchanged.
                    var previous = Texture;
                    Texture = Image.FromFile(path);
                    TexturePath = path;
                    previous?.Dispose();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Failed to load texture: {ex.Message}");
            }
        }

        /// <summary>
        /// Unlike LoadTexture, this neither updates TexturePath nor disposes the image it replaces.
        /// </summary>
        public void SetTexture(Image image) => Texture = image;

        public RectangleF GetDrawRect()
        {
            // With no texture the rectangle is empty, even when UseRegion is set.
            if (Texture == null) return new RectangleF(0, 0, 0, 0);

            float width = UseRegion ? Region.Width : Texture.Width;
            float height = UseRegion ? Region.Height : Texture.Height;

            // Example: a 64x32 texture with Centered gives (-32, -16, 64, 32), so the node's
            // position is the image centre; without Centered it gives (0, 0, 64, 32).
            float x = Centered ? -width / 2 : 0;
            float y = Centered ? -height / 2 : 0;

            return new RectangleF(x, y, width, height);
        }

        public override void _Ready()
        {
            base._Ready();
            // Loads only when nothing is loaded yet, so an image set through SetTexture or
            // Duplicate is kept.
            if (!string.IsNullOrEmpty(TexturePath) && Texture == null)
                LoadTexture(TexturePath);
        }

        public override Node Duplicate()
        {
            var duplicate = (Sprite)base.Duplicate();
            duplicate.TexturePath = TexturePath;
            duplicate.Modulate = Modulate;
            duplicate.FlipH = FlipH;
            duplicate.FlipV = FlipV;
            duplicate.Centered = Centered;
            duplicate.Region = Region;
            duplicate.UseRegion = UseRegion;
            if (Texture != null)
                duplicate.SetTexture((Image)Texture.Clone());
            return duplicate;
        }
    }
}
