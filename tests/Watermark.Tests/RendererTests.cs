/*
 * Exercises WatermarkHelper's rendering and ExifHelper directly, with no UI. Photos are generated
 * as solid-colour JPEGs in the temp folder, rendered, decoded with SkiaSharp and checked by size
 * and by sampled pixels. Colours are compared with a tolerance because JPEG encoding shifts them.
 * Global.Resolution is static, so each test sets it before rendering.
 */
using SkiaSharp;
using Watermark.Shared.Enums;
using Watermark.Shared.Models;

namespace Watermark.Tests
{
    [Collection("Global")]
    public class RendererTests
    {
        /// <summary>
        /// A test image beside the binaries, stored 16×8 with camera tags and a rotate-90
        /// orientation, as the assertions below show.
        /// </summary>
        static readonly string ExifJpg = Path.Combine(AppContext.BaseDirectory, "Data", "exif.jpg");

        static string Photo(int w, int h, SKColor color)
        {
            var path = Path.Combine(Path.GetTempPath(), "wm-photo-" + Guid.NewGuid().ToString("N") + ".jpg");
            using var bmp = new SKBitmap(w, h);
            bmp.Erase(color);
            File.WriteAllBytes(path, bmp.Encode(SKEncodedImageFormat.Jpeg, 95).ToArray());
            return path;
        }

        /// <summary>
        /// Each channel must be within 39; for example (250, 10, 5) counts as near red (255, 0, 0).
        /// </summary>
        static bool Near(SKColor a, SKColor b) => Math.Abs(a.Red - b.Red) < 40 && Math.Abs(a.Green - b.Green) < 40 && Math.Abs(a.Blue - b.Blue) < 40;

        [Fact]
        public async Task SingleTemplateAddsBordersBackgroundAndText()
        {
            Global.Resolution = "default";
            var canvas = new WMCanvas { Path = Photo(600, 400, SKColors.Gray), BackgroundColor = "#FF0000FF" };
            // borders are % of the photo's shorter side (400 px)
            canvas.BorderThickness.Left = canvas.BorderThickness.Right = canvas.BorderThickness.Top = 5;
            canvas.BorderThickness.Bottom = 25;
            canvas.Exif[canvas.ID] = new() { ["Make"] = "MAKE" };
            // An unknown font family and a logo path with no file behind it must not stop the
            // render.
            canvas.Children.Add(new WMContainer
            {
                ContainerAlignment = ContainerAlignment.Bottom,
                HeightPercent = 19,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Middle,
                Controls =
                [
                    new WMText { FontFamily = "NoSuchFont", FontSize = 80, FontColor = "#FFFFFF00", Exifs = [new WMExif { Value = "Make" }] },
                    new WMLogo { Path = "missing.png" },
                ]
            });

            var bytes = await new WatermarkHelper().GenerationAsync(canvas, preview: false);

            using var bmp = SKBitmap.Decode(bytes);
            // The borders are 5% of 400 = 20 px on the left, right and top, and 25% = 100 px at
            // the bottom. So 600×400 becomes 640×520, with the photo at y 20–420 and the bottom
            // band at y 420–520.
            Assert.Equal((640, 520), (bmp.Width, bmp.Height));
            // (5,5) lies in the 20 px top-left border, so it shows the background, which must come
            // out blue.
            Assert.True(Near(bmp.GetPixel(5, 5), SKColors.Blue));
            Assert.True(Near(bmp.GetPixel(320, 200), SKColors.Gray));
            int yellow = 0;
            for (int x = 0; x < 640; x++)
                for (int y = 420; y < 520; y++)
                    if (Near(bmp.GetPixel(x, y), SKColors.Yellow)) yellow++;
            // More than 200 yellow pixels in the bottom band show that the Make text was drawn in
            // its font colour.
            Assert.True(yellow > 200, $"text pixels: {yellow}");
        }

        [Fact]
        public async Task ExportAppliesResolutionAndMissingPhotoDoesNotThrow()
        {
            Global.Resolution = "1080";
            try
            {
                // missing photo -> 1500x1000 placeholder, +20% bottom border = 1200 high
                var canvas = new WMCanvas { Path = "/nonexistent/photo.jpg" };
                canvas.BorderThickness.Bottom = 20;
                using var bmp = SKBitmap.Decode(await new WatermarkHelper().GenerationAsync(canvas, preview: false));
                // Resolution 1080 scales the 1500×1200 result by 0.9: 1200 becomes 1080 and 1500
                // becomes 1350.
                Assert.Equal((1350, 1080), (bmp.Width, bmp.Height));
            }
            finally
            {
                // Restored in finally so a failed assert does not leave 1080 for later tests in
                // the collection.
                Global.Resolution = "default";
            }
        }

        [Fact]
        public async Task SplitImagesSumsWidthOrHeight()
        {
            Global.Resolution = "default";
            var paths = new List<string> { Photo(300, 200, SKColors.Red), Photo(150, 100, SKColors.Blue) };
            var helper = new WatermarkHelper();
            using var side = SKBitmap.Decode(await helper.SplitImages(paths, true, false));
            using var stacked = SKBitmap.Decode(await helper.SplitImages(paths, false, false));
            // Side by side, both photos are scaled to a common height of 100 (300×200 becomes
            // 150×100) and the widths add to 300. Stacked, both share a width of 150 and the
            // heights add to 200.
            Assert.Equal((300, 100), (side.Width, side.Height));
            Assert.Equal((150, 200), (stacked.Width, stacked.Height));
        }

        [Fact]
        public void ExifHelperReadsTagsAndThrowsOnNonImage()
        {
            var meta = ExifHelper.ReadImage(ExifJpg);
            Assert.Equal("TestMake", meta["Make"]);
            Assert.Equal("Test Model 1", meta["Model"]);
            Assert.Equal("f/1.8", meta["FNumber"]);
            Assert.Equal("1/125s", meta["ExposureTime"]);
            // stored 16x8 with orientation "rotate 90 CW"
            Assert.Equal(("8", "16"), (meta["Width"], meta["Height"]));

            var text = Path.GetTempFileName();
            File.WriteAllText(text, "not an image");
            // Any exception type passes; the reader only has to fail on a text file.
            Assert.ThrowsAny<Exception>(() => ExifHelper.ReadImage(text));
        }

        [Fact]
        public void AutoOrientTurnsRotatedImage()
        {
            using var codec = SKCodec.Create(ExifJpg);
            using var bitmap = SKBitmap.Decode(ExifJpg);
            using var turned = WatermarkHelper.AutoOrient(codec, bitmap);
            // stored red left / blue right; turned 90 CW: red on top, blue below
            Assert.Equal((8, 16), (turned.Width, turned.Height));
            // (4,2) lies in the top half and (4,13) in the bottom half of the 8×16 result.
            Assert.True(Near(turned.GetPixel(4, 2), SKColors.Red));
            Assert.True(Near(turned.GetPixel(4, 13), SKColors.Blue));
        }
    }
}
