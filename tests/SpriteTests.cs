/*
 * Checks Sprite's draw rectangle for centring and regions, how a texture is loaded or kept, and
 * that Duplicate copies all settings while giving the copy its own bitmap.
 */
using System.Drawing;
using System.IO;
using Xunit;

namespace ValsaRa.Tests
{
    public class SpriteTests
    {
        [Fact]
        public void DrawRectIsCentredOnTheOriginUnlessCenteredIsOff()
        {
            var sprite = new Sprite();
            sprite.SetTexture(new Bitmap(64, 32));
            // Centred means the origin sits at the middle: for 64 × 32 the corner is (-32, -16).
            Assert.Equal(new RectangleF(-32, -16, 64, 32), sprite.GetDrawRect());

            sprite.Centered = false;
            Assert.Equal(new RectangleF(0, 0, 64, 32), sprite.GetDrawRect());
        }

        [Fact]
        public void DrawRectTakesTheRegionSizeWithUseRegion()
        {
            // With UseRegion on, the 16 × 10 region sets the size and the 64 × 32 texture does
            // not.
            var sprite = new Sprite { UseRegion = true, Region = new Rectangle(8, 8, 16, 10), Centered = false };
            sprite.SetTexture(new Bitmap(64, 32));
            Assert.Equal(new RectangleF(0, 0, 16, 10), sprite.GetDrawRect());
        }

        [Fact]
        public void MissingFileLeavesTextureUnset()
        {
            var sprite = new Sprite();
            // A path to a file that does not exist leaves both Texture and TexturePath null.
            sprite.LoadTexture(Path.Combine(Path.GetTempPath(), "no-such-texture.png"));
            Assert.Null(sprite.Texture);
            Assert.Null(sprite.TexturePath);
        }

        [Fact]
        public void ReadyLoadsTheTexturePathLazilyButKeepsAGivenTexture()
        {
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".png");
            using (var bmp = new Bitmap(20, 10))
                bmp.Save(path, System.Drawing.Imaging.ImageFormat.Png);
            var lazy = new Sprite { TexturePath = path };
            // Setting TexturePath alone loads nothing; the bitmap is read only when _Ready runs.
            Assert.Null(lazy.Texture);
            lazy._Ready();
            Assert.Equal(new Size(20, 10), lazy.Texture.Size);

            var given = new Bitmap(5, 5);
            var kept = new Sprite { TexturePath = path };
            kept.SetTexture(given);
            // A texture set with SetTexture takes priority, so _Ready must not replace it from the
            // path.
            kept._Ready();
            Assert.Same(given, kept.Texture);
        }

        [Fact]
        public void DuplicateCopiesTheSettingsWithItsOwnImage()
        {
            var sprite = new Sprite
            {
                TexturePath = "hero.png",
                Modulate = Color.Red,
                FlipH = true,
                FlipV = true,
                Centered = false,
                Region = new Rectangle(1, 2, 3, 4),
                UseRegion = true
            };
            sprite.SetTexture(new Bitmap(8, 6));

            // Duplicate must return a Sprite, not a plain Node, for the copy's properties to be
            // read.
            var copy = Assert.IsType<Sprite>(sprite.Duplicate());

            Assert.Equal(("hero.png", Color.Red, true, true, false, new Rectangle(1, 2, 3, 4), true),
                (copy.TexturePath, copy.Modulate, copy.FlipH, copy.FlipV, copy.Centered, copy.Region, copy.UseRegion));
            // The copy has a separate bitmap of the same size, not a shared reference.
            Assert.NotSame(sprite.Texture, copy.Texture);
            Assert.Equal(sprite.Texture.Size, copy.Texture.Size);
        }
    }
}
