/*
 * Renders templates and photo collages with SkiaSharp into JPEG bytes on thread-pool threads. Each
 * path lays out in full-resolution coordinates and hands a drawing callback to Render, which picks
 * the output size from the preview cap or Global.Resolution, scales the canvas and encodes. For a
 * Single canvas, Generate loads and orients the photo, adds borders and an optional frame, and
 * DrawContainers docks each container, inside which DrawContainer stacks text, logos, lines and
 * nested containers. Load, Cover, Place and DrawBox are the shared decoding, fitting and box
 * helpers.
 */
using SkiaSharp;
using Watermark.Shared.Enums;

namespace Watermark.Shared.Models
{
    /// <summary>
    /// 水印渲染器。
    /// 布局规则：单图的输出 = 照片 + 四边边框，边框宽度为照片短边的百分比（勾选“边框等宽”的边取其中最大值）；
    /// 拼图/按Logo的输出为 CustomWidth x CustomHeight。容器停靠在输出的 ContainerAlignment 一侧，
    /// 宽/高为输出的 WidthPercent/HeightPercent（0 = 扣除边距后的整边），另一轴在边距之间居中；
    /// 所有边距为输出短边的百分比。子组件沿 Orientation 堆叠，各占容器该方向的 Percent%（0 = 均分剩余），
    /// 整体与组件内容按容器的水平/竖直对齐放置；嵌套容器占满其格子（宽高非 0 时为格子的百分比）。
    /// 文字、线条、圆角、阴影、模糊等以 px 计的数值针对短边 1000 px 的输出，随输出等比缩放。
    /// </summary>
    public class WatermarkHelper : IWMWatermarkHelper
    {
        /// <summary>
        /// Longest output side in preview mode; also the decode limit for photos loaded for
        /// previews.
        /// </summary>
        const int PreviewMax = 1600;
        static readonly SKSamplingOptions Sampling = new(SKFilterMode.Linear, SKMipmapMode.Linear);

        public Task<byte[]> GenerationAsync(WMCanvas canvas, SKBitmap? source = null, bool async = false, bool preview = false)
            => Task.Run(() => Generate(canvas, source, preview));

        public Task<byte[]> SplitImages(List<string> paths, bool horizon, bool preview) => Task.Run(() =>
        {
            // Missing or undecodable files are dropped; if none remain, the result is an empty
            // array rather than an image.
            var bmps = paths.Select(p => Load(p, preview ? PreviewMax : 0)).Where(b => b != null).ToList();
            if (bmps.Count == 0) return Array.Empty<byte>();
            // 横向拼接统一为最小的高度，纵向统一为最小的宽度（只缩小）
            float common = horizon ? bmps.Min(b => b.Height) : bmps.Min(b => b.Width);
            // Each image is scaled to the common side keeping its aspect. For example, 6000x4000
            // and 3000x3000 side by side share height 3000, giving 4500x3000 and 3000x3000 in a
            // 7500x3000 output.
            var sizes = bmps.Select(b => horizon ? new SKSize(b.Width * common / b.Height, common) : new SKSize(common, b.Height * common / b.Width)).ToList();
            int w = (int)Math.Round(horizon ? sizes.Sum(s => s.Width) : common);
            int h = (int)Math.Round(horizon ? common : sizes.Sum(s => s.Height));
            var bytes = Render(w, h, preview, cv =>
            {
                float pos = 0;
                for (int i = 0; i < bmps.Count; i++)
                {
                    var r = horizon ? SKRect.Create(pos, 0, sizes[i].Width, h) : SKRect.Create(0, pos, w, sizes[i].Height);
                    using var img = SKImage.FromBitmap(bmps[i]);
                    cv.DrawImage(img, r, Sampling);
                    pos += horizon ? sizes[i].Width : sizes[i].Height;
                }
            });
            // Load created these bitmaps, so they are disposed once Render has encoded.
            bmps.ForEach(b => b.Dispose());
            return bytes;
        });

        /// <summary>
        /// 按 EXIF 方向旋转/翻转；无需处理时返回同一实例。
        /// </summary>
        public static SKBitmap AutoOrient(SKCodec codec, SKBitmap bitmap)
        {
            if (codec == null || bitmap == null) return bitmap;
            float w = bitmap.Width, h = bitmap.Height;
            SKMatrix m = codec.EncodedOrigin switch
            {
                SKEncodedOrigin.TopRight => new SKMatrix(-1, 0, w, 0, 1, 0, 0, 0, 1),
                SKEncodedOrigin.BottomRight => new SKMatrix(-1, 0, w, 0, -1, h, 0, 0, 1),
                SKEncodedOrigin.BottomLeft => new SKMatrix(1, 0, 0, 0, -1, h, 0, 0, 1),
                SKEncodedOrigin.LeftTop => new SKMatrix(0, 1, 0, 1, 0, 0, 0, 0, 1),
                SKEncodedOrigin.RightTop => new SKMatrix(0, -1, h, 1, 0, 0, 0, 0, 1),
                SKEncodedOrigin.RightBottom => new SKMatrix(0, -1, h, -1, 0, w, 0, 0, 1),
                SKEncodedOrigin.LeftBottom => new SKMatrix(0, 1, 0, -1, 0, w, 0, 0, 1),
                _ => SKMatrix.Identity,
            };
            // Returning the same instance lets Load compare references to decide whether to
            // dispose its input.
            if (m.IsIdentity) return bitmap;
            // Only the four transposing orientations have ScaleX 0, and for those the result swaps
            // width and height.
            bool swap = m.ScaleX == 0;
            var result = new SKBitmap(new SKImageInfo(swap ? bitmap.Height : bitmap.Width, swap ? bitmap.Width : bitmap.Height, bitmap.ColorType, bitmap.AlphaType));
            using var cv = new SKCanvas(result);
            cv.SetMatrix(m);
            cv.DrawBitmap(bitmap, 0, 0);
            return result;
        }

        byte[] Generate(WMCanvas canvas, SKBitmap source, bool preview)
        {
            // Relative container and logo paths and default.jpg are resolved inside this template
            // folder.
            string folder = Global.AppPath.TemplatesFolder + canvas.ID + Path.DirectorySeparatorChar;
            if (canvas.CanvasType != CanvasType.Single)
            {
                // Non-Single canvases ignore source and draw only the background and containers on
                // a fixed-size output.
                int cw = canvas.CustomWidth > 0 ? canvas.CustomWidth : 6000, ch = canvas.CustomHeight > 0 ? canvas.CustomHeight : 4000;
                return Render(cw, ch, preview, cv =>
                {
                    var all = SKRect.Create(cw, ch);
                    Fill(cv, all, canvas.BackgroundColor);
                    DrawContainers(cv, canvas, all, folder, preview);
                });
            }

            var ip = canvas.ImageProperties ?? new WMImage();
            // 没有照片时用模板的 default.jpg（“基本图片”打开时），都没有就画一张灰色占位图
            var photo = source ?? Load(string.IsNullOrEmpty(canvas.Path) ? (ip.Show ? folder + "default.jpg" : null) : canvas.Path, preview ? PreviewMax : 0);
            // Records ownership: a caller-supplied source is left alone, while a loaded or
            // placeholder bitmap is disposed by Own after encoding.
            bool own = source == null;
            if (photo == null)
            {
                photo = new SKBitmap(1500, 1000);
                photo.Erase(new SKColor(0xFFBDBDBD));
                own = true;
            }
            // s is 1% of the photo's short side, e.g. 40 px for a 6000x4000 photo, so Left 5 gives
            // a 200 px border.
            float s = Math.Min(photo.Width, photo.Height) / 100f;
            var bt = canvas.BorderThickness;
            var same = canvas.BorderSameWidth;
            float[] b = { (float)bt.Left * s, (float)bt.Top * s, (float)bt.Right * s, (float)bt.Bottom * s };
            bool[] eq = { same.Left, same.Top, same.Right, same.Bottom };
            // DefaultIfEmpty keeps Max from throwing when no side is checked.
            float max = Enumerable.Range(0, 4).Where(i => eq[i]).Select(i => b[i]).DefaultIfEmpty(0).Max();
            for (int i = 0; i < 4; i++) if (eq[i]) b[i] = max;
            float w = photo.Width + b[0] + b[2], h = photo.Height + b[1] + b[3];

            var fp = canvas.FrameProperties;
            using var photoImg = SKImage.FromBitmap(photo);
            Action<SKCanvas> bordered = cv =>
            {
                var all = SKRect.Create(w, h);
                // u is 1/1000 of this bordered layer's short side, e.g. 4.4 for a 6400x4400
                // result.
                float u = Math.Min(w, h) / 1000f;
                if (!(fp.Enabled && fp.BeforeBkTransparent))
                {
                    Fill(cv, all, canvas.BackgroundColor);
                    // The blurred photo covers the whole area and so fills the borders around the
                    // sharp copy drawn next.
                    if (ip.EnableGaussianBlur) Blurred(cv, photoImg, all, ip.GaussianDeep * u);
                }
                var pr = SKRect.Create(b[0], b[1], photo.Width, photo.Height);
                DrawBox(cv, photoImg, pr, null, ip.EnableShadow, ip.ShadowColor, ip.ShadowRange * u, ip.EnableRadius ? ip.CornerRadius * u : 0);
                DrawContainers(cv, canvas, all, folder, preview);
            };
            // Without a frame, the bordered layout is the final output.
            if (!fp.Enabled) return Own(Render((int)Math.Round(w), (int)Math.Round(h), preview, bordered), photo, own);

            // 画幅：输出比例为 LengthWidthRatio，内容居中，内边距为内容短边的 BorderPadding%
            float pad = Math.Min(w, h) * fp.BorderPadding / 100f;
            var parts = (canvas.LengthWidthRatio ?? "").Split(':');
            // A valid "x:y" with two positive numbers is used. Otherwise the padded content's own
            // ratio is used, so the frame adds only the padding.
            float ratio = parts.Length == 2 && float.TryParse(parts[0], out var rx) && float.TryParse(parts[1], out var ry) && rx > 0 && ry > 0 ? rx / ry : (w + 2 * pad) / (h + 2 * pad);
            // Grows one axis only, until the padded content fits. For example, padded content of
            // 6840x4840 at ratio 1 gives fh = max(4840, 6840) = 6840 and a 6840x6840 frame.
            float fh = Math.Max(h + 2 * pad, (w + 2 * pad) / ratio), fw = fh * ratio;
            return Own(Render((int)Math.Round(fw), (int)Math.Round(fh), preview, cv =>
            {
                var all = SKRect.Create(fw, fh);
                float u = Math.Min(fw, fh) / 1000f;
                Fill(cv, all, canvas.BackgroundColor);
                if (fp.EnableGaussianBlur) Blurred(cv, photoImg, all, fp.GaussianDeep * u);
                var content = SKRect.Create((fw - w) / 2, (fh - h) / 2, w, h);
                float radius = fp.EnableRadius ? fp.CornerRadius * u : 0;
                // No image is passed, so only the shadow and a transparent box are drawn around
                // the content.
                DrawBox(cv, null, content, null, fp.EnableShadow, fp.ShadowColor, fp.ShadowRange * u, radius);
                cv.Save();
                // Clipping to the rounded content and moving the origin let the bordered drawing
                // run unchanged inside the frame.
                cv.ClipRoundRect(new SKRoundRect(content, radius), antialias: true);
                cv.Translate(content.Left, content.Top);
                bordered(cv);
                cv.Restore();
            }), photo, own);
        }

        static byte[] Own(byte[] bytes, SKBitmap photo, bool own)
        {
            // Called only after Render has returned, when the photo is no longer drawn.
            if (own) photo.Dispose();
            return bytes;
        }

        /// <summary>
        /// 建画布并按预览上限或导出分辨率（目标高度，只缩小）缩放，编码为 JPEG。
        /// </summary>
        static byte[] Render(int w, int h, bool preview, Action<SKCanvas> draw)
        {
            float k = 1;
            // Preview caps the longest side at 1600; export caps the height at a numeric
            // Resolution. For example, 6000x4000 becomes 1600x1067 in preview and 1620x1080 for
            // "1080". Both only shrink, and "default" keeps full size.
            if (preview) k = Math.Min(1f, (float)PreviewMax / Math.Max(w, h));
            else if (int.TryParse(Global.Resolution, out var target) && target > 0 && h > target) k = (float)target / h;
            // Max(1, ...) keeps the surface at least 1x1 for tiny inputs.
            int ow = Math.Max(1, (int)Math.Round(w * k)), oh = Math.Max(1, (int)Math.Round(h * k));
            using var surface = SKSurface.Create(new SKImageInfo(ow, oh, SKColorType.Rgba8888, SKAlphaType.Premul));
            var cv = surface.Canvas;
            // JPEG has no alpha, so white shows wherever the drawing leaves transparent pixels.
            cv.Clear(SKColors.White);
            // Scaling the canvas lets every draw callback work in unscaled layout coordinates.
            cv.Scale((float)ow / w, (float)oh / h);
            draw(cv);
            using var img = surface.Snapshot();
            // Preview encodes at 90. Export uses Global.Quality when it is between 1 and 100, and
            // 100 otherwise.
            int q = preview ? 90 : Global.Quality is > 0 and <= 100 ? Global.Quality : 100;
            using var data = img.Encode(SKEncodedImageFormat.Jpeg, q);
            return data.ToArray();
        }

        /// <summary>
        /// 读取图片并按 EXIF 方向摆正；文件缺失或无法解码时返回 null。maxSide > 0 时解码为较小尺寸（预览）。
        /// </summary>
        internal static SKBitmap Load(string path, int maxSide = 0)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return null;
            try
            {
                using var codec = SKCodec.Create(path);
                if (codec == null) return null;
                var info = codec.Info;
                // For example, a 6000x4000 file with maxSide 1600 gives sc 0.267, and the codec
                // decodes at the supported size it reports nearest that scale. An sc of 1 or more
                // decodes at full size.
                float sc = maxSide > 0 ? (float)maxSide / Math.Max(info.Width, info.Height) : 1;
                if (sc < 1) info = info.WithSize(codec.GetScaledDimensions(sc));
                var bmp = SKBitmap.Decode(codec, info.WithColorType(SKColorType.Rgba8888).WithAlphaType(SKAlphaType.Premul));
                var oriented = AutoOrient(codec, bmp);
                // When orienting produced a new bitmap, the unrotated one is freed.
                if (oriented != bmp) bmp?.Dispose();
                return oriented;
            }
            catch
            {
                // Any decode failure is treated like a missing file.
                return null;
            }
        }

        /// <summary>
        /// Returns null for empty or unparsable strings, so each caller supplies its own default
        /// colour.
        /// </summary>
        static SKColor? Color(string s) => !string.IsNullOrEmpty(s) && SKColor.TryParse(s, out var c) ? c : null;

        static void Fill(SKCanvas cv, SKRect r, string color)
        {
            using var paint = new SKPaint { Color = Color(color) ?? SKColors.Transparent };
            cv.DrawRect(r, paint);
        }

        static void Blurred(SKCanvas cv, SKImage img, SKRect r, float sigma)
        {
            cv.Save();
            cv.ClipRect(r);
            using var paint = new SKPaint { ImageFilter = SKImageFilter.CreateBlur(sigma, sigma, SKShaderTileMode.Clamp) };
            cv.DrawImage(img, Cover(img.Width, img.Height, r), Sampling, paint);
            cv.Restore();
        }

        static SKRect Cover(float iw, float ih, SKRect r)
        {
            // The larger scale makes the image cover r completely, centred, and the caller's clip
            // crops the overflow. For example, a 100x50 image in a 100x100 rect becomes 200x100
            // starting at x = -50.
            float sc = Math.Max(r.Width / iw, r.Height / ih);
            return SKRect.Create(r.MidX - iw * sc / 2, r.MidY - ih * sc / 2, iw * sc, ih * sc);
        }

        /// <summary>
        /// 画一个圆角矩形区域：阴影、背景色、再按 cover 铺满图片。
        /// </summary>
        static void DrawBox(SKCanvas cv, SKImage img, SKRect r, string background, bool shadow, string shadowColor, float sigma, float radius)
        {
            var rr = new SKRoundRect(r, radius);
            // A shadow needs both the flag and a positive sigma. An unparsable shadow colour falls
            // back to half-transparent black.
            if (shadow && sigma > 0)
            {
                // 阴影只画在区域外，透明背景下不会透出
                using var sp = new SKPaint { Color = Color(shadowColor) ?? new SKColor(0, 0, 0, 0x80), IsAntialias = true, MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, sigma) };
                cv.Save();
                cv.ClipRoundRect(rr, SKClipOperation.Difference, true);
                cv.DrawRoundRect(rr, sp);
                cv.Restore();
            }
            using var bp = new SKPaint { Color = Color(background) ?? SKColors.Transparent, IsAntialias = true };
            cv.DrawRoundRect(rr, bp);
            // Without an image, only the shadow and the background are drawn.
            if (img == null) return;
            cv.Save();
            cv.ClipRoundRect(rr, antialias: true);
            cv.DrawImage(img, Cover(img.Width, img.Height, r), Sampling);
            cv.Restore();
        }

        static SKRect Place(SKRect area, float w, float h, HorizontalAlignment ha, VerticalAlignment va)
        {
            // Any alignment other than Left/Right or Top/Bottom centres on that axis.
            float x = ha == HorizontalAlignment.Left ? area.Left : ha == HorizontalAlignment.Right ? area.Right - w : area.MidX - w / 2;
            float y = va == VerticalAlignment.Top ? area.Top : va == VerticalAlignment.Bottom ? area.Bottom - h : area.MidY - h / 2;
            return SKRect.Create(x, y, w, h);
        }

        static void DrawContainers(SKCanvas cv, WMCanvas canvas, SKRect all, string folder, bool preview)
        {
            // m is 1% of the output's short side; margins are multiplied by it.
            float m = Math.Min(all.Width, all.Height) / 100f;
            foreach (var c in canvas.Children.Where(c => c.Enabled))
            {
                var g = c.Margin;
                float l = (float)g.Left * m, t = (float)g.Top * m, r = (float)g.Right * m, b = (float)g.Bottom * m;
                // On a 6000x4000 output, m is 40 and margins of 2 are 80 px. WidthPercent 0 gives
                // 6000-160 = 5840, HeightPercent 10 gives 400, and Bottom docking puts y at
                // 4000-80-400 = 3520.
                float w = c.WidthPercent > 0 ? all.Width * (float)c.WidthPercent / 100 : all.Width - l - r;
                float h = c.HeightPercent > 0 ? all.Height * (float)c.HeightPercent / 100 : all.Height - t - b;
                // Starts centred between the margins on both axes; the docking below overrides one
                // axis.
                float x = l + (all.Width - l - r - w) / 2, y = t + (all.Height - t - b - h) / 2;
                if (c.ContainerAlignment == ContainerAlignment.Left) x = l;
                else if (c.ContainerAlignment == ContainerAlignment.Right) x = all.Width - r - w;
                else if (c.ContainerAlignment == ContainerAlignment.Top) y = t;
                else y = all.Height - b - h;
                // m * 0.1 is the per-1000 unit passed down for px-valued properties.
                DrawContainer(cv, canvas, c, SKRect.Create(all.Left + x, all.Top + y, w, h), folder, m * 0.1f, preview);
            }
        }

        static void DrawContainer(SKCanvas cv, WMCanvas canvas, WMContainer c, SKRect rect, string folder, float u, bool preview)
        {
            var p = c.ContainerProperties;
            cv.Save();
            // Rotation is about the container's centre and stays in effect for all its controls
            // until the Restore at the end.
            if (c.Angle != 0) cv.RotateDegrees((float)c.Angle, rect.MidX, rect.MidY);
            // An absolute path that exists is used as is; anything else is treated as a file name
            // in the template folder.
            string imgPath = string.IsNullOrEmpty(c.Path) ? null : Path.IsPathRooted(c.Path) && File.Exists(c.Path) ? c.Path : folder + c.Path;
            using var bmp = Load(imgPath, preview ? PreviewMax : 0);
            using var img = bmp == null ? null : SKImage.FromBitmap(bmp);
            DrawBox(cv, img, rect, c.BackgroundColor, p.EnableShadow, p.ShadowColor, (float)p.ShadowRange * u, p.EnableRadius ? (float)p.CornerRadius * u : 0);

            bool hor = c.Orientation == Orientation.Horizontal;
            float len = hor ? rect.Width : rect.Height;
            var ctrls = c.Controls;
            // Positive percents take that share of the main-axis length, and the zero-percent
            // controls split the rest evenly. For example, length 1000 with 30, 0 and 0 gives 300,
            // 350 and 350. If the fixed shares exceed the length, the auto controls get 0 and the
            // block overflows.
            float fixedLen = ctrls.Where(x => x.Percent > 0).Sum(x => (float)x.Percent) * len / 100;
            int auto = ctrls.Count(x => x.Percent <= 0);
            float autoLen = auto > 0 ? Math.Max(0, len - fixedLen) / auto : 0;
            float total = fixedLen + autoLen * auto;
            // The whole block is aligned as one unit along the main axis, using the container's
            // alignment for that axis.
            float pos = hor
                ? c.HorizontalAlignment == HorizontalAlignment.Left ? rect.Left : c.HorizontalAlignment == HorizontalAlignment.Right ? rect.Right - total : rect.MidX - total / 2
                : c.VerticalAlignment == VerticalAlignment.Top ? rect.Top : c.VerticalAlignment == VerticalAlignment.Bottom ? rect.Bottom - total : rect.MidY - total / 2;
            foreach (var ctrl in ctrls)
            {
                float size = ctrl.Percent > 0 ? (float)ctrl.Percent * len / 100 : autoLen;
                var slot = hor ? SKRect.Create(pos, rect.Top, size, rect.Height) : SKRect.Create(rect.Left, pos, rect.Width, size);
                pos += size;
                var g = ctrl.Margin;
                // u * 10 is 1% of the output's short side, the same scale as container margins.
                var inner = new SKRect(slot.Left + (float)g.Left * u * 10, slot.Top + (float)g.Top * u * 10, slot.Right - (float)g.Right * u * 10, slot.Bottom - (float)g.Bottom * u * 10);
                // A slot consumed by its margins is skipped rather than drawn with a negative
                // size.
                if (inner.Width <= 0 || inner.Height <= 0) continue;
                try
                {
                    if (ctrl is WMText text) DrawText(cv, canvas, text, inner, c, folder, u);
                    else if (ctrl is WMLogo logo) DrawLogo(cv, canvas, logo, inner, c, folder);
                    else if (ctrl is WMLine line) DrawLine(cv, line, inner, u);
                    else if (ctrl is WMContainer nested)
                    {
                        // A nested container is a percentage of its slot, or the whole slot at 0,
                        // and is positioned with the parent's alignment.
                        float nw = nested.WidthPercent > 0 ? inner.Width * (float)nested.WidthPercent / 100 : inner.Width;
                        float nh = nested.HeightPercent > 0 ? inner.Height * (float)nested.HeightPercent / 100 : inner.Height;
                        DrawContainer(cv, canvas, nested, Place(inner, nw, nh, c.HorizontalAlignment, c.VerticalAlignment), folder, u, preview);
                    }
                }
                catch
                {
                    // 缺失或损坏的 Logo/字体只让该组件不画，整张图照常输出
                }
            }
            cv.Restore();
        }

        static Dictionary<string, string> Meta(WMCanvas canvas, string bound)
        {
            var exif = canvas.Exif;
            // Lookup order: the text's bound ID, then the canvas ID, then the first set the
            // dictionary enumerates, then ExifHelper.DefaultMeta.
            if (exif != null && bound != null && exif.TryGetValue(bound, out var m)) return m;
            if (exif != null && exif.TryGetValue(canvas.ID, out m)) return m;
            return exif?.Values.FirstOrDefault() ?? ExifHelper.DefaultMeta;
        }

        static void DrawText(SKCanvas cv, WMCanvas canvas, WMText t, SKRect area, WMContainer c, string folder, float u)
        {
            var meta = Meta(canvas, t.BindedContainerId);
            string s = string.Join(" ", (t.Exifs ?? new()).Select(e => e.Prefix + (e.Value != null && meta.TryGetValue(e.Value, out var v) ? v : "") + e.Suffix));
            // Nothing is drawn when every item resolves to whitespace.
            if (string.IsNullOrWhiteSpace(s)) return;
            var style = new SKFontStyle(t.IsBold ? SKFontStyleWeight.Bold : SKFontStyleWeight.Normal, SKFontStyleWidth.Normal, t.IsItalic ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright);
            // Tries Global.FontFile for the template folder first, then a system family match,
            // then the default typeface.
            var tf = Global.FontFile(t.FontFamily, folder) ?? SKFontManager.Default.MatchFamily(t.FontFamily ?? "", style) ?? SKTypeface.Default;
            // 字体缺少字符（如中文）时改用系统中含该字符的字体
            var missing = s.FirstOrDefault(ch => !char.IsWhiteSpace(ch) && !tf.ContainsGlyph(ch));
            // The fallback is matched for the first unsupported character found; if no system font
            // matches, the current typeface is kept.
            if (missing != default) tf = SKFontManager.Default.MatchCharacter(t.FontFamily, style, null, missing) ?? tf;
            float pad = t.EnableBorder ? (float)t.BorderPadding * u : 0;
            float size = (float)t.FontSize > 0 ? (float)t.FontSize * u : area.Height * 0.6f;
            // Bold and italic are synthesised by emboldening and skewing only when the chosen
            // typeface lacks them.
            using var font = new SKFont(tf, size) { Embolden = t.IsBold && !tf.IsBold, SkewX = t.IsItalic && !tf.IsItalic ? -0.2f : 0, Subpixel = true };
            float tw = font.MeasureText(s);
            // Text wider than its slot is shrunk in proportion. For example, width 500, padding 10
            // and a measured 600 scale the size by 480/600 = 0.8.
            if (tw + 2 * pad > area.Width && tw > 0)
            {
                font.Size *= Math.Max(0.01f, area.Width - 2 * pad) / tw;
                tw = font.MeasureText(s);
            }
            font.GetFontMetrics(out var fm);
            // Ascent is negative, so Descent - Ascent is the line height, and the padding is added
            // on both sides.
            var box = Place(area, tw + 2 * pad, fm.Descent - fm.Ascent + 2 * pad, c.HorizontalAlignment, c.VerticalAlignment);
            if (t.EnableBorder && t.BorderWidth > 0)
            {
                using var bp = new SKPaint { Color = Color(t.BorderColor) ?? SKColors.Black, Style = SKPaintStyle.Stroke, StrokeWidth = (float)t.BorderWidth * u, IsAntialias = true };
                cv.DrawRoundRect(new SKRoundRect(box, (float)t.BorderRadius * u), bp);
            }
            using var paint = new SKPaint { Color = Color(t.FontColor) ?? SKColors.Black, IsAntialias = true };
            // The baseline sits pad below the box top, minus Ascent, which puts the glyph tops at
            // the box's inner edge.
            cv.DrawText(s, box.Left + pad, box.Top + pad - fm.Ascent, SKTextAlign.Left, font, paint);
        }

        static void DrawLogo(SKCanvas cv, WMCanvas canvas, WMLogo logo, SKRect area, WMContainer c, string folder)
        {
            string logoes = Global.AppPath.LogoesFolder;
            string path = null;
            // Automatic mode looks for a file in the Logoes folder whose name without extension
            // equals the metadata Make, ignoring case, e.g. "canon.png" for Make "Canon".
            if (logo.AutoSetLogo && Directory.Exists(logoes))
            {
                string make = Meta(canvas, null).GetValueOrDefault("Make")?.Trim();
                path = Directory.GetFiles(logoes).FirstOrDefault(f => !string.IsNullOrEmpty(make) && string.Equals(Path.GetFileNameWithoutExtension(f), make, StringComparison.OrdinalIgnoreCase));
            }
            if (path == null && !string.IsNullOrEmpty(logo.Path))
            {
                // A file in the template folder wins; otherwise the name is looked up in the
                // Logoes folder.
                path = File.Exists(folder + logo.Path) ? folder + logo.Path : Path.Combine(logoes, logo.Path);
            }
            using var bmp = Load(path);
            if (bmp == null) return;
            if (logo.White2Transparent)
            {
                var px = bmp.Pixels;
                // Pixels whose red, green and blue are all above 235 become transparent, and the
                // edited array is assigned back to the bitmap.
                for (int i = 0; i < px.Length; i++)
                    if (px[i].Red > 235 && px[i].Green > 235 && px[i].Blue > 235) px[i] = SKColors.Transparent;
                bmp.Pixels = px;
            }
            // The logo is fitted inside its slot keeping its aspect ratio, then aligned by the
            // container's alignment.
            float sc = Math.Min(area.Width / bmp.Width, area.Height / bmp.Height);
            using var img = SKImage.FromBitmap(bmp);
            cv.DrawImage(img, Place(area, bmp.Width * sc, bmp.Height * sc, c.HorizontalAlignment, c.VerticalAlignment), Sampling);
        }

        static void DrawLine(SKCanvas cv, WMLine line, SKRect area, float u)
        {
            // Thickness is scaled by u but is never thinner than 1 layout unit.
            using var paint = new SKPaint { Color = Color(line.Color) ?? SKColors.Black, StrokeWidth = Math.Max(1, (float)line.Thickness * u), IsAntialias = true };
            if (line.Orientation == Orientation.Horizontal) cv.DrawLine(area.Left, area.MidY, area.Right, area.MidY, paint);
            else cv.DrawLine(area.MidX, area.Top, area.MidX, area.Bottom, paint);
        }
    }
}
