/*
 * Supplies the launcher's colours, a label factory and embedded artwork, each bitmap decoded once
 * on first use into 32-bit ARGB at 96 DPI. RenderFrame draws a window-sized bitmap in logical
 * units. It first fills a mirrored-tile background inset by 5 units. It then cuts the frame from
 * one image at a third of its size: fixed corner pieces, top and bottom bands tiled across, and
 * side edges tiled down, with every second tile mirrored. SakuraPanel is a transparent container
 * that can draw a border-coloured rule along its top.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace Launcher.Presentation
{
    /// <summary>
    /// Theme colours, embedded artwork and the tiled ornamental window frame.
    /// </summary>
    internal static class SakuraTheme
    {
        internal static readonly Color Ink = Color.FromArgb(242, 225, 205);
        internal static readonly Color Muted = Color.FromArgb(190, 168, 142);
        internal static readonly Color Gold = Color.FromArgb(215, 180, 125);
        internal static readonly Color Rose = Color.FromArgb(239, 183, 198);
        internal static readonly Color Ground = Color.FromArgb(16, 19, 16);
        internal static readonly Color Border = Color.FromArgb(117, 83, 51);

        /// <summary>
        /// Lazy's default mode builds the bitmap once and keeps it for the process. If the resource
        /// is missing, the exception is cached and rethrown on each later Value.
        /// </summary>
        private static readonly Lazy<Bitmap> Frame = new(() => Load("Sakura.Frame.png"));
        private static readonly Lazy<Bitmap> Background = new(() => Load("Sakura.Background.png"));
        internal static readonly Lazy<Bitmap> Art = new(() => Load("Sakura.Art.png"));

        /// <summary>
        /// A GDI+ Bitmap needs its source stream open for its lifetime, so the image is copied into
        /// a fresh bitmap and both the stream and the source are disposed. SourceCopy writes alpha
        /// as is rather than blending it onto the empty copy.
        /// </summary>
        private static Bitmap Load(string name)
        {
            using Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name)
                ?? throw new InvalidOperationException("Falta el recurso de interfaz: " + name);
            using Bitmap bitmap = new(stream);
            Bitmap copy = new Bitmap(bitmap.Width, bitmap.Height, PixelFormat.Format32bppArgb);
            copy.SetResolution(96, 96);
            using Graphics graphics = Graphics.FromImage(copy);
            graphics.CompositingMode = CompositingMode.SourceCopy;
            graphics.DrawImage(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
            return copy;
        }

        /// <summary>
        /// pixels is the device size, and drawing happens in logical units through ScaleTransform.
        /// For example, 1290x780 at a scale of 1.5 gives 860x520 units. Sizes below 1 are clamped
        /// to 1 pixel. The caller owns the returned bitmap.
        /// </summary>
        internal static Bitmap RenderFrame(Size pixels, float dpiScale)
        {
            Bitmap bitmap = new(Math.Max(1, pixels.Width), Math.Max(1, pixels.Height), PixelFormat.Format32bppArgb);
            bitmap.SetResolution(96f * dpiScale, 96f * dpiScale);
            using Graphics g = Graphics.FromImage(bitmap);
            g.ScaleTransform(dpiScale, dpiScale);
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            g.PixelOffsetMode = PixelOffsetMode.HighQuality;

            float width = pixels.Width / dpiScale;
            float height = pixels.Height / dpiScale;
            using (TextureBrush interior = new(Background.Value, WrapMode.TileFlipXY))
            {
                // The background is tiled at 40% of its source size and flipped on alternate tiles
                // in both axes, so tile edges meet without seams.
                interior.ScaleTransform(0.4f, 0.4f);
                g.FillRectangle(interior, 5f, 5f, width - 10f, height - 10f);
            }

            // Frame art is 977x1610 source pixels drawn at one third size, so the 210-pixel top
            // band becomes topBand (70 units) and a 460-pixel middle tile spans about 153 units.
            const float topBand = 70f;
            const float third = 0.33333334f;
            const int corner = 260;
            const int head = 210;
            const int side = 257;
            const int edge = 41;
            const int bottom = 100;
            const int frameWidth = 977;
            const int frameHeight = 1610;
            using ImageAttributes attributes = new();
            attributes.SetWrapMode(WrapMode.TileFlipXY);

            // The top row is drawn first, then the bottom row, then the two sides. The sides span
            // from the 70-unit top band down to the bottom band. The right-hand pieces take 257
            // source pixels rather than the left corner's 260.
            DrawPiece(new Rectangle(0, 0, corner, head), 0, 0);
            // The band's width is the window width minus (260 + 257) / 3 units. At 860 units that
            // is about 687.7, which DrawTiled fills with ceil(687.7 / 153.3) = 5 tiles.
            DrawTiled(new Rectangle(corner, 0, 460, head),
                      new RectangleF(corner * third, 0, width - corner * third - side * third, topBand));
            DrawPiece(new Rectangle(frameWidth - side, 0, side, head), width - side * third, 0);
            DrawPiece(new Rectangle(0, frameHeight - bottom, corner, bottom), 0, height - bottom * third);
            DrawTiled(new Rectangle(corner, frameHeight - bottom, 460, bottom),
                      new RectangleF(corner * third, height - bottom * third, width - corner * third - side * third, bottom * third));
            DrawPiece(new Rectangle(frameWidth - side, frameHeight - bottom, side, bottom), width - side * third, height - bottom * third);
            // The side source is 1610 - 210 - 100 = 1300 pixels high, so each vertical tile is
            // about 433.3 units.
            DrawTiled(new Rectangle(0, head, edge, frameHeight - head - bottom),
                      new RectangleF(0, topBand, edge * third, height - topBand - bottom * third), vertical: true);
            DrawTiled(new Rectangle(frameWidth - edge, head, edge, frameHeight - head - bottom),
                      new RectangleF(width - edge * third, topBand, edge * third, height - topBand - bottom * third), vertical: true);
            return bitmap;

            void DrawTiled(Rectangle source, RectangleF destination, bool vertical = false)
            {
                // Skips any band whose destination is empty, as happens when the window is smaller
                // than the corner pieces.
                if (destination.Width <= 0 || destination.Height <= 0) return;
                GraphicsState state = g.Save();
                // The clip cuts off the part of the last tile that overruns the band.
                g.SetClip(destination, CombineMode.Intersect);
                float tile = (vertical ? source.Height : source.Width) * third;
                int repeats = (int)Math.Ceiling((vertical ? destination.Height : destination.Width) / tile);
                for (int repeat = 0; repeat < repeats; repeat++)
                {
                    GraphicsState tileState = g.Save();
                    // A mirrored tile is translated one extra tile along and then scaled by -1, so
                    // it lands back in its own slot. For horizontal repeat 1, it draws from X + 2
                    // * tile back to X + tile.
                    bool flipped = repeat % 2 == 1;
                    g.TranslateTransform(destination.X + (vertical ? 0 : repeat * tile + (flipped ? tile : 0)),
                                         destination.Y + (vertical ? repeat * tile + (flipped ? tile : 0) : 0));
                    g.ScaleTransform(vertical ? 1 : flipped ? -1 : 1, vertical && flipped ? -1 : 1);
                    DrawPiece(source, 0, 0);
                    g.Restore(tileState);
                }
                g.Restore(state);
            }

            // Maps the source rectangle to a parallelogram (upper-left, upper-right, lower-left)
            // at one third of its pixel size, under whatever transform is current. The TileFlipXY
            // attributes make interpolation at the piece's edges sample mirrored pixels.
            void DrawPiece(Rectangle source, float x, float y)
                => g.DrawImage(Frame.Value, new[] { new PointF(x, y), new PointF(x + source.Width * third, y), new PointF(x, y + source.Height * third) },
                    new RectangleF(source.X, source.Y, source.Width, source.Height), GraphicsUnit.Pixel, attributes);
        }

        /// <summary>
        /// When prose is true the label uses a sans-serif face, otherwise a serif one. AutoSize is
        /// off, so callers must set bounds. Mnemonics are off, so an '&amp;' in the text shows
        /// literally.
        /// </summary>
        internal static Label Label(string text, float points = 10f, Color? colour = null, bool prose = false)
            => new() { Text = text, ForeColor = colour ?? Ink, BackColor = Color.Transparent,
                       Font = new Font(prose ? "Segoe UI" : "Georgia", points), AutoSize = false, UseMnemonic = false };
    }

    /// <summary>Transparent container that relies on the root panel's framed background.</summary>
    internal class SakuraPanel : Panel
    {
        /// <summary>
        /// Hidden from designer serialization, so it is only ever set in code.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal bool TopRule { get; set; }

        internal SakuraPanel()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.SupportsTransparentBackColor, true);
            BackColor = Color.Transparent;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (!TopRule) return;
            // The rule is inset by 46 logical units at each end: 46 pixels at 96 DPI, 69 at 144.
            int offset = (int)(46 * e.Graphics.DpiX / 96f);
            using Pen pen = new(SakuraTheme.Border);
            e.Graphics.DrawLine(pen, offset, 0, Width - offset, 0);
        }
    }
}
