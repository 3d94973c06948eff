using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;


namespace Zenvatra.MatrixLibrary.Licensing
{
    #region ActivationPanel
    /// <summary>
    /// Panel that paints a nine-slice drop-shadow frame from one shared bitmap. The four corners
    /// are copied unscaled, the four edges are stretched along their length, and the middle is
    /// stretched both ways.
    /// </summary>
    [Serializable()]
    internal sealed class ActivationPanel : CustomPaintControl
    {

        static Bitmap bitmapShadow;

        public ActivationPanel()
        {
            // The transparent back colour lets the shadow's alpha blend over the parent.
            // ResizeRedraw repaints the whole frame on resize, because the stretched edges depend
            // on the size.
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.ResizeRedraw, true);
        }

        /// <summary>
        /// The shadow bitmap is loaded once and shared by all panels.
        /// </summary>
        static ActivationPanel()
        {
            bitmapShadow = ImageResources.EleventhImage() as Bitmap;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            int left, bottom, left2, bottom2;
            Bitmap bm;
            Graphics g = e.Graphics;

            // left2 and bottom2 are the widths of the left and right columns; left and bottom are
            // the heights of the top and bottom rows.
            bottom2 = 14;
            left2 = 14;
            left = 8;
            bottom = 14;
            bm = bitmapShadow;
            Rectangle rectClient = this.ClientRectangle;

            // Clamping to at least 1 keeps every crop rectangle non-empty.
            if (left2 < 1)
                left2 = 1;
            if (bottom2 < 1)
                bottom2 = 1;
            if (left < 1)
                left = 1;
            if (bottom < 1)
                bottom = 1;

            // A client area narrower than 28 or shorter than 22 pixels would make the corners
            // overlap, so nothing is drawn.
            if (rectClient.Width < (left2 + bottom2))
            {
                return;
            }
            if (rectClient.Height < (left + bottom))
            {
                return;
            }

            // Cropping to 32bpp ARGB keeps the corner's alpha for blending.
            using (Image bm_shadowTL = GraphicsHelper.CropBitmap(bm, new Rectangle(0, 0, left2, left), System.Drawing.Imaging.PixelFormat.Format32bppArgb))
            {
                g.DrawImage(bm_shadowTL, 0, 0);
            }

            using (Image bm_shadowTR = GraphicsHelper.CropBitmap(bm, new Rectangle(bm.Width - bottom2, 0, bottom2, left), System.Drawing.Imaging.PixelFormat.Format32bppArgb))
            {
                g.DrawImage(bm_shadowTR, rectClient.Right - bottom2, 0);
            }

            using (Image bm_shadowBR = GraphicsHelper.CropBitmap(bm, new Rectangle(bm.Width - bottom2, bm.Height - bottom, bottom2, bottom), System.Drawing.Imaging.PixelFormat.Format32bppArgb))
            {
                g.DrawImage(bm_shadowBR, rectClient.Right - bottom2, rectClient.Bottom - bottom);
            }

            using (Image bm_shadowBL = GraphicsHelper.CropBitmap(bm, new Rectangle(0, bm.Height - bottom, left2, bottom), System.Drawing.Imaging.PixelFormat.Format32bppArgb))
            {
                g.DrawImage(bm_shadowBL, 0, rectClient.Bottom - bottom);
            }

            // The source span is one pixel short of the middle strip. For example, a 40-pixel-wide
            // bitmap gives 40 - 14 - 14 - 1 = 11 source pixels, stretched across clientWidth - 28.
            g.DrawImage(bm as Image, new RectangleF(left2, 0, (rectClient.Width - left2 - bottom2), left), new RectangleF(left2, 0, (bm.Width - left2 - bottom2 - 1), left), GraphicsUnit.Pixel);
            g.DrawImage(bm as Image, new RectangleF(left2, rectClient.Bottom - bottom, (rectClient.Width - left2 - bottom2), bottom), new RectangleF(left2, bm.Height - bottom, (bm.Width - left2 - bottom2 - 1), bottom), GraphicsUnit.Pixel);
            g.DrawImage(bm as Image, new RectangleF(0, left, left2, (rectClient.Height - left - bottom)), new RectangleF(0, left, left2, (bm.Height - left - bottom - 1)), GraphicsUnit.Pixel);
            g.DrawImage(bm as Image, new RectangleF(rectClient.Right - bottom2, left, bottom2, (rectClient.Height - left - bottom)), new RectangleF(bm.Width - bottom2, left, bottom2, (bm.Height - left - bottom - 1)), GraphicsUnit.Pixel);
            // The centre fill is drawn last, between all four edges.
            g.DrawImage(bm as Image, new RectangleF(left2, left, (rectClient.Right - bottom2 - left2), (rectClient.Height - left - bottom)), new RectangleF(left2, left, (bm.Width - bottom2 - left2 - 1), (bm.Height - left - bottom - 1)), GraphicsUnit.Pixel);
        }
    }
    #endregion

}
