/*
 * Paints a nine-slice shadow frame from one shared bitmap. The bitmap's four corners are drawn at
 * fixed size, and its four edges and centre are stretched to fill the control's client area. The
 * static constructor loads the bitmap once for all instances. Each paint then slices it using
 * fixed column widths and row heights.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;


namespace Zenvatra.MatrixLibrary.Licensing
{
    #region ActivationPanel
    [Serializable()]
    internal sealed class ActivationPanel : CustomPaintControl
    {

        /// <summary>
        /// Shared by every instance and loaded once by the static constructor. OnPaint crops its
        /// corners and edges, so the bitmap must be wider than leftWidth + rightWidth and taller
        /// than topHeight + bottomHeight.
        /// </summary>
        static Bitmap bitmapShadow;

        public ActivationPanel()
        {
            // ResizeRedraw repaints the whole control on every resize, which is needed because the
            // stretched edge and centre slices depend on the client size.
            // SupportsTransparentBackColor lets BackColor be transparent.
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.ResizeRedraw, true);
        }

        static ActivationPanel()
        {
            // The `as` cast yields null, rather than throwing, if the resource is an Image that is
            // not a Bitmap.
            bitmapShadow = ImageResources.EleventhImage() as Bitmap;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            int topHeight, bottomHeight, leftWidth, rightWidth;
            Bitmap bm;
            Graphics g = e.Graphics;

            // The widths of the left and right columns and the heights of the top and bottom rows.
            rightWidth = 14;
            leftWidth = 14;
            topHeight = 8;
            bottomHeight = 14;
            bm = bitmapShadow;
            Rectangle rectClient = this.ClientRectangle;

            // Clamping each size to at least 1 pixel keeps every crop and source rectangle
            // non-empty if the constants above are changed.
            if (leftWidth < 1)
                leftWidth = 1;
            if (rightWidth < 1)
                rightWidth = 1;
            if (topHeight < 1)
                topHeight = 1;
            if (bottomHeight < 1)
                bottomHeight = 1;

            // Painting stops when the client area cannot hold both corners. For example, a width
            // of 20 is less than 14 + 14, so only what base.OnPaint drew remains.
            if (rectClient.Width < (leftWidth + rightWidth))
            {
                return;
            }
            if (rectClient.Height < (topHeight + bottomHeight))
            {
                return;
            }

            // Corners are copied at natural size, and each cropped copy is disposed right after it
            // is drawn. The top-left corner takes source (0,0,14,8) and lands at the client
            // origin.
            using (Image bm_shadowTL = GraphicsHelper.CropBitmap(bm, new Rectangle(0, 0, leftWidth, topHeight), System.Drawing.Imaging.PixelFormat.Format32bppArgb))
            {
                g.DrawImage(bm_shadowTL, 0, 0);
            }

            using (Image bm_shadowTR = GraphicsHelper.CropBitmap(bm, new Rectangle(bm.Width - rightWidth, 0, rightWidth, topHeight), System.Drawing.Imaging.PixelFormat.Format32bppArgb))
            {
                g.DrawImage(bm_shadowTR, rectClient.Right - rightWidth, 0);
            }

            using (Image bm_shadowBR = GraphicsHelper.CropBitmap(bm, new Rectangle(bm.Width - rightWidth, bm.Height - bottomHeight, rightWidth, bottomHeight), System.Drawing.Imaging.PixelFormat.Format32bppArgb))
            {
                g.DrawImage(bm_shadowBR, rectClient.Right - rightWidth, rectClient.Bottom - bottomHeight);
            }

            using (Image bm_shadowBL = GraphicsHelper.CropBitmap(bm, new Rectangle(0, bm.Height - bottomHeight, leftWidth, bottomHeight), System.Drawing.Imaging.PixelFormat.Format32bppArgb))
            {
                g.DrawImage(bm_shadowBL, 0, rectClient.Bottom - bottomHeight);
            }

            // Top edge: the strip between the corners is stretched across the client width minus
            // 28. The source width drops one extra pixel, so a 40-pixel-wide bitmap gives 40 - 14
            // - 14 - 1 = 11 source pixels.
            g.DrawImage(bm, new RectangleF(leftWidth, 0, (rectClient.Width - leftWidth - rightWidth), topHeight), new RectangleF(leftWidth, 0, (bm.Width - leftWidth - rightWidth - 1), topHeight), GraphicsUnit.Pixel);
            g.DrawImage(bm, new RectangleF(leftWidth, rectClient.Bottom - bottomHeight, (rectClient.Width - leftWidth - rightWidth), bottomHeight), new RectangleF(leftWidth, bm.Height - bottomHeight, (bm.Width - leftWidth - rightWidth - 1), bottomHeight), GraphicsUnit.Pixel);
            // The left and right edges stretch the bitmap's middle rows to the client height minus
            // topHeight + bottomHeight (22 here).
            g.DrawImage(bm, new RectangleF(0, topHeight, leftWidth, (rectClient.Height - topHeight - bottomHeight)), new RectangleF(0, topHeight, leftWidth, (bm.Height - topHeight - bottomHeight - 1)), GraphicsUnit.Pixel);
            g.DrawImage(bm, new RectangleF(rectClient.Right - rightWidth, topHeight, rightWidth, (rectClient.Height - topHeight - bottomHeight)), new RectangleF(bm.Width - rightWidth, topHeight, rightWidth, (bm.Height - topHeight - bottomHeight - 1)), GraphicsUnit.Pixel);
            // The centre uses the same one-pixel-short source area and fills everything inside the
            // four edges.
            g.DrawImage(bm, new RectangleF(leftWidth, topHeight, (rectClient.Right - rightWidth - leftWidth), (rectClient.Height - topHeight - bottomHeight)), new RectangleF(leftWidth, topHeight, (bm.Width - rightWidth - leftWidth - 1), (bm.Height - topHeight - bottomHeight - 1)), GraphicsUnit.Pixel);
        }
    }
    #endregion

}
