/*
 * A panel that paints two images across its whole client area with complementary opacities, so
 * Image1 fades out as Image2 fades in. Setting either image or Blend repaints the panel. While
 * Animate is true, a 50 ms timer moves the blend by 0.1 per tick and reverses direction at either
 * end.
 */
namespace PenPusher
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Windows.Forms;

    /// <summary>
    /// Shows Image1 blended into Image2: Blend 0 shows Image1, 1 shows Image2. While Animate is on
    /// a timer swings the blend between the two; off shows Image1.
    /// </summary>
    public class BlendPanel : Panel
    {
        /// <summary>
        /// The panel owns this timer and disposes it in Dispose.
        /// </summary>
        private readonly Timer timer = new Timer { Interval = 50 };
        private float blend;
        private float step = 0.1F;
        private Image image1;
        private Image image2;

        public BlendPanel()
        {
            this.DoubleBuffered = true;
            this.timer.Tick += this.timer_Tick;
        }

        public Image Image1
        {
            get { return this.image1; }
            set { this.image1 = value; this.Invalidate(); }
        }

        public Image Image2
        {
            get { return this.image2; }
            set { this.image2 = value; this.Invalidate(); }
        }

        public float Blend
        {
            get { return this.blend; }
            // Out-of-range values are clamped: 1.3 becomes 1 and -0.2 becomes 0.
            set { this.blend = Math.Max(0F, Math.Min(1F, value)); this.Invalidate(); }
        }

        public bool Animate
        {
            get { return this.timer.Enabled; }
            set
            {
                if (value != this.timer.Enabled)
                {
                    this.timer.Enabled = value;
                    if (!value)
                    {
                        this.Blend = 0F;
                    }
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Image1 is drawn first at opacity 1 - blend and Image2 on top at opacity blend, so a
            // blend of 0.3 paints them at 0.7 and 0.3.
            this.DrawImage(e.Graphics, this.image1, 1F - this.blend);
            this.DrawImage(e.Graphics, this.image2, this.blend);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.timer.Dispose();
            }
            base.Dispose(disposing);
        }

        private void DrawImage(Graphics graphics, Image image, float opacity)
        {
            if (image == null || opacity <= 0F)
            {
                return;
            }
            using (ImageAttributes attributes = new ImageAttributes())
            {
                // A new ColorMatrix starts as the identity, and Matrix33 scales alpha, which gives
                // the requested opacity.
                attributes.SetColorMatrix(new ColorMatrix { Matrix33 = opacity });
                graphics.DrawImage(image, this.ClientRectangle, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
            }
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // Flips the sign of the step whenever adding it would leave 0..1, so the blend bounces
            // back instead of sticking at a clamped limit.
            if (this.blend + this.step > 1F || this.blend + this.step < 0F)
            {
                this.step = -this.step;
            }
            this.Blend = this.blend + this.step;
        }
    }
}
