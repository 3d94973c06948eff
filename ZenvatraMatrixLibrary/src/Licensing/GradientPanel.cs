/*
 * Paints a panel background as a linear, mirrored three-stop or elliptical radial gradient between
 * BackColor and GradientColor, optionally inside a scaled and shifted rectangle, then draws an
 * optional picture on top. Every property setter stores its value and calls Invalidate, so OnPaint
 * reads the fields fresh on each repaint. The private ShouldSerialize and Reset pairs follow the
 * Windows Forms designer convention, letting the designer skip or restore default values. The
 * gradient is drawn only when no BackgroundImage is set and GradientColor differs from BackColor;
 * otherwise painting goes to the base class.
 */
using System;
using System.CodeDom.Compiler;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Zenvatra.MatrixLibrary.Licensing
{
    [Serializable]
    internal class GradientPanel : CustomPaintControl
    {
        /// <summary>
        /// Color.Empty means unset; the GradientColor getter then reports BackColor instead.
        /// </summary>
        private Color gradientColor;
        /// <summary>
        /// Angle in degrees passed straight to LinearGradientBrush, so only the two linear styles
        /// use it; the radial style ignores it.
        /// </summary>
        private float gradientAngle;
        /// <summary>
        /// Chooses the fill in OnPaint: A is linear, a is mirrored linear, B is radial, and any
        /// other value draws no gradient.
        /// </summary>
        private ServerMode gradientStyle;
        /// <summary>
        /// Pixel shift applied to the gradient rectangle after scaling.
        /// </summary>
        private Point rectOffset;
        private Image picture;
        private Point imageLocation;
        /// <summary>
        /// Per-axis percentage of the client size that the gradient covers; (100,100) fills the
        /// whole client area, and a zero component leaves that axis unscaled.
        /// </summary>
        private Point sizePercent = new Point(100, 100);

        public GradientPanel() : base()
        {
            base.SetStyle(ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor, true);
        }

        public Color GradientColor
        {
            get
            {
                // With no colour set, a new panel reports BackColor here, so it shows no gradient
                // and OnPaint takes the base path.
                if (gradientColor == Color.Empty)
                {
                    return BackColor;
                }
                return gradientColor;
            }
            set
            {
                gradientColor = value;
                Invalidate();
            }
        }

        private void ResetGradientColor()
        {
            gradientColor = Color.Empty;
            Invalidate();
        }

        private bool ShouldSerializeGradientColor()
        {
            // True only when a colour was set and it differs from BackColor; OnPaint reuses this
            // test to decide whether a gradient would be visible at all.
            if (gradientColor != Color.Empty)
            {
                return gradientColor != BackColor;
            }
            return false;
        }

        public float GradientAngle
        {
            get
            {
                return gradientAngle;
            }
            set
            {
                gradientAngle = value;
                Invalidate();
            }
        }

        public ServerMode GradientStyle
        {
            get
            {
                return gradientStyle;
            }
            set
            {
                gradientStyle = value;
                Invalidate();
            }
        }

        public Point RectOffset
        {
            get
            {
                return rectOffset;
            }
            set
            {
                rectOffset = value;
                Invalidate();
            }
        }

        private bool ShouldSerializeRectOffset()
        {
            return rectOffset != Point.Empty;
        }

        private void ResetRectOffset()
        {
            rectOffset = Point.Empty;
            Invalidate();
        }

        public Point SizePercent
        {
            get
            {
                return sizePercent;
            }
            set
            {
                sizePercent = value;
                Invalidate();
            }
        }

        private bool ShouldSerializeSizePercent()
        {
            // Serialized whenever either axis differs from the default of 100.
            if (sizePercent.X != 100)
            {
                return true;
            }
            return sizePercent.Y != 100;
        }

        private void ResetSizePercent()
        {
            sizePercent = new Point(100, 100);
            Invalidate();
        }

        public Image Picture
        {
            get
            {
                return picture;
            }
            set
            {
                picture = value;
                Invalidate();
            }
        }

        public Point ImageLocation
        {
            get
            {
                return imageLocation;
            }
            set
            {
                imageLocation = value;
                Invalidate();
            }
        }

        private bool ShouldSerializeImageLocation()
        {
            return imageLocation != Point.Empty;
        }

        private void ResetImageLocation()
        {
            imageLocation = Point.Empty;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // All three must hold for the gradient path: no background image, a gradient colour
            // distinct from BackColor, and a non-empty client area.
            if (BackgroundImage is null && ShouldSerializeGradientColor() && Width > 0 & Height > 0)
            {
                var clientRectangle = ClientRectangle;
                e.Graphics.SmoothingMode = SmoothingMode.HighSpeed;
                // SizePercent is non-empty unless it is set to (0,0), so with the default the base
                // painting normally runs first and the gradient is laid over it.
                if (!sizePercent.IsEmpty || !rectOffset.IsEmpty || gradientStyle == ServerMode.B)
                {
                    base.OnPaint(e);
                }

                if (!sizePercent.IsEmpty)
                {
                    if (sizePercent.X != 0)
                    {
                        // Multiplying before dividing keeps integer precision: a 200x80 client
                        // with SizePercent (50,25) becomes 100x20, and fractions are truncated.
                        clientRectangle.Width = clientRectangle.Width * sizePercent.X / 100;
                    }

                    if (sizePercent.Y != 0)
                    {
                        clientRectangle.Height = clientRectangle.Height * sizePercent.Y / 100;
                    }
                }

                if (!rectOffset.IsEmpty)
                {
                    // The shift can move the rectangle partly outside the client area; drawing
                    // there is clipped.
                    clientRectangle.X += rectOffset.X;
                    clientRectangle.Y += rectOffset.Y;
                }

                // Scaling can truncate a side to zero, and the brushes reject an empty rectangle.
                if (clientRectangle.Width > 0 && clientRectangle.Height > 0)
                switch (gradientStyle)
                {
                    case ServerMode.A:
                        {
                            // Blends from BackColor at the start edge to GradientColor at the end
                            // edge along gradientAngle; TileFlipXY mirrors the pattern beyond the
                            // rectangle.
                            var linearGradientBrush = new LinearGradientBrush(clientRectangle, BackColor, GradientColor, gradientAngle);
                            try
                            {
                                linearGradientBrush.WrapMode = WrapMode.TileFlipXY;
                                e.Graphics.FillRectangle(linearGradientBrush, clientRectangle);
                                break;
                            }
                            finally
                            {
                                // The finally block disposes the brush even though the break sits
                                // inside the try.
                                linearGradientBrush?.Dispose();
                            }
                        }

                    case ServerMode.a:
                        {
                            base.OnPaint(e);
                            var linearGradientBrush = new LinearGradientBrush(clientRectangle, BackColor, GradientColor, gradientAngle);
                            try
                            {
                                linearGradientBrush.WrapMode = WrapMode.TileFlipXY;
                                // ColorBlend(3) allocates three-entry arrays and Positions[0]
                                // stays 0, so the stops are 0, 0.5 and 1 and the colour runs
                                // BackColor, GradientColor, BackColor, peaking in the middle.
                                var colorBlend = new ColorBlend(3) { Colors = new Color[3] { BackColor, GradientColor, BackColor }, Positions = { [1] = 0.5f, [2] = 1f } };
                                linearGradientBrush.InterpolationColors = colorBlend;
                                e.Graphics.FillRectangle(linearGradientBrush, clientRectangle);
                                break;
                            }
                            finally
                            {
                                linearGradientBrush?.Dispose();
                            }
                        }

                    case ServerMode.B:
                        {
                            // Fills the ellipse inscribed in the rectangle, with GradientColor at
                            // the centre fading to BackColor at the rim; the corners outside the
                            // ellipse keep the base painting done earlier.
                            var graphicsPath = new GraphicsPath();
                            try
                            {
                                graphicsPath.AddEllipse(clientRectangle);
                                var pathGradientBrush = new PathGradientBrush(graphicsPath) { CenterColor = GradientColor, SurroundColors = new Color[1] { BackColor } };
                                try
                                {
                                    e.Graphics.FillPath(pathGradientBrush, graphicsPath);
                                }
                                finally
                                {
                                    pathGradientBrush?.Dispose();
                                }

                                break;
                            }
                            finally
                            {
                                graphicsPath?.Dispose();
                            }
                        }
                    default:
                        {
                            break;
                        }
                }
            }
            else
            {
                base.OnPaint(e);
            }

            // The picture is drawn last, on either branch, so it sits above the gradient or the
            // base painting.
            if (picture != null)
            {
                e.Graphics.DrawImage(picture, imageLocation);
            }
        }
    }
}
