/*
 * Supplies the shared window, button and progress bar styling drawn in SakuraTheme colours. The
 * window's root panel fills the client area and holds a themed frame bitmap. That bitmap is
 * rendered again at the panel's size and the screen's DPI scale each time the panel resizes. The
 * progress bar paints itself, either as a proportional gold fill or, while Marquee is on, as a
 * quarter-width band moved by a 30 ms timer.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Launcher.Presentation
{
    /// <summary>
    /// Fixed-size, centred form on the Ground colour whose root panel carries the rendered frame as
    /// its background, rendered again whenever the panel's size changes.
    /// </summary>
    internal class SakuraWindow : Form
    {
        protected readonly Panel Root = new() { Dock = DockStyle.Fill, BackColor = SakuraTheme.Ground, BackgroundImageLayout = ImageLayout.None };

        internal SakuraWindow()
        {
            ClientSize = new Size(860, 560);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = SakuraTheme.Ground;
            ForeColor = SakuraTheme.Ink;
            // Subscribed before the panel is added, so the size change from docking it into the
            // form also renders the first frame.
            Root.SizeChanged += (_, _) => RenderBackground();
            Controls.Add(Root);
        }

        void RenderBackground()
        {
            using Graphics graphics = Root.CreateGraphics();
            // The old bitmap is kept until the new one is assigned, so the panel never holds a
            // disposed image; at 144 DPI the scale passed is 144 / 96 = 1.5.
            Image? previous = Root.BackgroundImage;
            Root.BackgroundImage = SakuraTheme.RenderFrame(Root.ClientSize, graphics.DpiX / 96f);
            previous?.Dispose();
        }
    }

    internal sealed class SakuraButton : Button
    {
        internal SakuraButton()
        {
            FlatStyle = FlatStyle.Flat;
            FlatAppearance.BorderColor = SakuraTheme.Gold;
            BackColor = SakuraTheme.Ground;
            ForeColor = SakuraTheme.Ink;
            Font = new Font("Georgia", 10f);
            Height = 36;
            Cursor = Cursors.Hand;
        }
    }

    /// <summary>
    /// Thin bar filled to Value percent; while Marquee is true a band runs across it instead.
    /// </summary>
    internal sealed class SakuraProgressBar : Control
    {
        readonly System.Windows.Forms.Timer animation = new() { Interval = 30 };
        int percent;
        int offset;

        internal SakuraProgressBar()
        {
            // Double buffering with full custom painting avoids flicker on each timer tick, and
            // ResizeRedraw repaints the fill when the width changes.
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw, true);
            BackColor = SakuraTheme.Border;
            animation.Tick += (_, _) =>
            {
                // The offset wraps at Width + Width/4 + 1 so the band can leave fully on the
                // right; for Width 200 it runs 0 to 250 in steps of 6, drawing the 50-pixel band
                // from -50 up to 250.
                offset = (offset + 6) % (Width + Width / 4 + 1);
                Invalidate();
            };
        }

        internal int Value
        {
            get => percent;
            set
            {
                // Out-of-range input is pinned, so 150 shows as 100 and -5 as 0.
                percent = Math.Clamp(value, 0, 100);
                Invalidate();
            }
        }

        internal bool Marquee
        {
            get => animation.Enabled;
            set
            {
                animation.Enabled = value;
                // Each switch restarts the band just off the left edge.
                offset = 0;
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            using SolidBrush fill = new(SakuraTheme.Gold);
            // The solid fill uses integer maths, so Width 200 at 37 percent fills 200 * 37 / 100 =
            // 74 pixels.
            if (Marquee) e.Graphics.FillRectangle(fill, offset - Width / 4, 0, Width / 4, Height);
            else e.Graphics.FillRectangle(fill, 0, 0, Width * percent / 100, Height);
        }

        protected override void Dispose(bool disposing)
        {
            // The timer belongs to this control and is released with it.
            if (disposing) animation.Dispose();
            base.Dispose(disposing);
        }
    }
}
