/*
 * Provides static GDI+ helpers for the library's drawing: cropping, opacity, tinting, cached
 * Gaussian kernels, shadowed text and labels, colour arithmetic and hex colour conversion.
 * DrawLabel places an optional image beside or above the text and shrinks the text bounds around
 * it, then hands off to DrawShadowedString. For shadows, DrawLabel uses TintBitmap to colour the
 * image; both DrawLabel and DrawShadowedString blur the result with a kernel from
 * GetGaussianKernel. The kernel cache and the 5x5 colour matrix are static and shared by every
 * caller. The kernel cache is guarded by a lock on the class type.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Collections.Specialized;
using System.Threading;

namespace Zenvatra.MatrixLibrary.Licensing
{
	internal sealed partial class GraphicsHelper
	{
		/// <summary>
		/// Cache of Gaussian kernels keyed by the boxed float blur amount, filled lazily by
		/// GetGaussianKernel and never cleared.
		/// </summary>
		private static HybridDictionary _gaussians;
		
		/// <summary>
		/// Identity 5x5 colour matrix; callers copy it into a ColorMatrix and change only element
		/// [3,3], which scales alpha.
		/// </summary>
		private static float [][] _colorMatrix =
		{
			new float[]{ 1, 0, 0, 0, 0},
			new float[]{ 0, 1, 0, 0, 0},
			new float[]{ 0, 0, 1, 0, 0},
			new float[]{ 0, 0, 0, 1, 0},
			new float[]{ 0, 0, 0, 0, 1},
		};

		/// <summary>
		/// Saturation table covering sums from -255 to 512: the entry at index v + 255 holds v
		/// clamped to 0..255.
		/// </summary>
		private static readonly byte[] _clampLUT = new byte[3 * 256];

		private GraphicsHelper()
		{
		}

		static GraphicsHelper()
		{
			_gaussians = new HybridDictionary(64);

			// Each entry stores i - 255 clamped, so index 0 gives 0, index 300 gives 45 and index
			// 600 gives 255.
			for (int i = 0; i < _clampLUT.Length; i++)
			{
				int v = i - 255;

				_clampLUT[i] = (byte)(v < 0 ? 0 : (v > 255 ? 255 : v));
			}
		}

		public static Bitmap CropBitmap(Bitmap source, Rectangle bounds, PixelFormat format)
		{
			// When the bounds cover the whole source, it returns a clone instead, and the clone
			// keeps the source's own pixel format rather than the requested one.
			if (bounds.X == 0 && bounds.Y == 0 && bounds.Width == source.Width && bounds.Height == source.Height)
				return source.Clone() as Bitmap;

			Bitmap target = new Bitmap(bounds.Width, bounds.Height, format);

			try
			{
				using (Graphics g = Graphics.FromImage(target))
					g.DrawImage(source, new Rectangle(0, 0, bounds.Width, bounds.Height), bounds, GraphicsUnit.Pixel);
			}
			catch
			{
				// Any drawing failure disposes the partly built bitmap and the method returns null
				// instead of throwing, so callers must check for null.
				if (target != null)
					target.Dispose();

				target = null;
			}

			return target;
		}

		/// <summary>
		/// Returns a new 32bpp ARGB copy with every pixel's alpha scaled by opacity / 255, so 255
		/// keeps alpha, 128 roughly halves it and 0 makes the image invisible.
		/// </summary>
		public static Bitmap ApplyOpacity(Image bmp, int opacity)
		{
			Bitmap target = new Bitmap(bmp.Width, bmp.Height, PixelFormat.Format32bppArgb);

			ColorMatrix cm = new ColorMatrix(_colorMatrix);

			using (ImageAttributes attributes = new ImageAttributes())
			{
				cm[3, 3] = opacity / 255.0F;
				attributes.ClearColorMatrix();
				attributes.SetColorMatrix(cm, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

				using (Graphics g = Graphics.FromImage(target))
					g.DrawImage(bmp, new Rectangle(0, 0, target.Width, target.Height), 0, 0, target.Width, target.Height, GraphicsUnit.Pixel, attributes);
			}

			return target;
		}

		/// <summary>
		/// Replaces each pixel's RGB with the colour's RGB and keeps the pixel's alpha,
		/// bitwise-ANDed with the colour's alpha bits when that alpha is not 255.
		/// </summary>
		public static unsafe Bitmap TintBitmap(Bitmap image, Color color, bool nonDestructive)
		{
			BitmapData targetData = null, maskData = null;
			Bitmap target = null;

			try
			{
				// Non-destructive mode writes into a new bitmap and reads the source read-only;
				// otherwise the source is locked read-write and changed in place.
				if (nonDestructive)
				{
					target = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
					maskData = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
					targetData = target.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
				}
				else
				{
					maskData = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
					targetData = maskData;
				}

				int* maskPtr = (int*)maskData.Scan0.ToPointer();
				int* targetPtr = (int*)targetData.Scan0.ToPointer();
				// Stride is in bytes and the pointers step in 4-byte ints, so it is divided by
				// four; delta is the padding, in ints, skipped at the end of each row.
				int stride = maskData.Stride >> 2;
				int delta = stride - image.Width;
				int targ = (color.R << 16) | (color.G << 8) | color.B;
				// The mask is a bitwise AND, not a multiply: with colour alpha 0x80, a pixel alpha
				// of 0xFF becomes 0x80 but 0x7F becomes 0.
				int alpha = color.A != 255 ? (color.A << 24) : unchecked((int)0xff000000);
				int w = image.Width;
				int h = image.Height;

				for (int y = 0; y < h; y++)
				{
					int x;

					for (x = 0; x < w; x++)
					{
						*targetPtr = (*maskPtr & alpha) | targ;

						maskPtr++;
						targetPtr++;
					}

					maskPtr += delta;
					targetPtr += delta;
				}
			}
			catch (Exception)
			{
				// On failure it unlocks and disposes the new target so no locked or orphaned
				// bitmap escapes, then rethrows the original exception.
				if (target != null)
				{
					if (targetData != null)
					{
						target.UnlockBits(targetData);
						targetData = null;
					}

					if (nonDestructive)
						target.Dispose();
				}

				throw;
			}
			finally
			{
				// In destructive mode targetData is the same lock as maskData, and target is null,
				// so only the source unlock runs.
				if (maskData != null)
					image.UnlockBits(maskData);
				if (targetData != null && target != null)
					target.UnlockBits(targetData);
			}

			// In destructive mode target was never assigned, so the result is null and the caller
			// must use the bitmap it passed in.
			return target;
		}

		/// <summary>
		/// Adds the offset and saturates to a byte, so 250 + 10 gives 255 and 5 - 10 gives 0.
		/// </summary>
		private static byte Clamp(int src, int offset)
		{
			int v = src + offset;

			return (v < 0 ? (byte)0 : (v > 255 ? (byte)255 : (byte)v));
		}

		/// <summary>
		/// Builds byte offsets from a kernel's centre pixel for 4-byte pixels: rows step by
		/// scanline and columns by 4. For a 3x3 kernel with a 400-byte scanline, entry [0,0] is
		/// -400 - 4 = -404.
		/// </summary>
		private static int[,] CreateOffsetsMatrix(ConvolutionKernel matrix, int scanline)
		{
			int w = matrix.Rows;
			int h = matrix.Columns;

			int[,] matrixOffset = new int[w, h];

			int cx = w >> 1;
			int cy = h >> 1;

			for (int j = 0; j < w; j++)
				for (int i = 0; i < h; i++)
					matrixOffset[j, i] = ((i - cy) * scanline) + (j - cx) * 4;

			return matrixOffset;
		}

		/// <summary>
		/// Same offset table as CreateOffsetsMatrix, but the first index runs over the kernel's
		/// Columns and the second over its Rows.
		/// </summary>
		private static int[,] CreateOffsetsMatrixY(ConvolutionKernel matrix, int scanline)
		{
			int w = matrix.Columns;
			int h = matrix.Rows;

			int[,] matrixOffset = new int[w, h];

			int cx = w >> 1;
			int cy = h >> 1;

			for (int j = 0; j < w; j++)
				for (int i = 0; i < h; i++)
					matrixOffset[j, i] = ((i - cy) * scanline) + (j - cx) * 4;

			return matrixOffset;
		}

		/// <summary>
		/// Returns a one-dimensional Gaussian kernel for a blur amount and caches it so each
		/// distinct amount is built once.
		/// </summary>
		public static ConvolutionKernel GetGaussianKernel(float amount)
		{
			// The fast path reads the cache without locking; a miss is checked again under the
			// lock before a kernel is built.
			object obj = _gaussians[amount];

			if (obj != null)
				return (ConvolutionKernel)obj;

			Monitor.Enter(typeof(GraphicsHelper));

			try
			{
				obj = _gaussians[amount];

				if (obj == null)
				{
					int sum = 0;
					// The kernel width is the amount rounded up and then made odd so there is a
					// centre tap: 4 gives 5 and 3 stays 3.
					int columns = (int)Math.Ceiling(amount);

					if ((columns & 1) == 0)
						columns++;

					int[,] vec = new int[columns, 1];
					double sigmaQuare = 2 * amount;
					// Weights are round(impact * e^(-x^2 / (2 * amount))). For amount 3, impact is
					// about 530.5, so the weights are [449, 531, 449] and the sum is 1429.
					double impact = 1 / (sigmaQuare * Math.PI) * 10000;

					int mid = columns >> 1;

					for (int x = 1; x <= mid; x++)
					{
						int weight = (int)Math.Round(impact * Math.Pow(Math.E, ((-(x * x)) / sigmaQuare)));

						vec[mid + x, 0] = weight;
						vec[mid - x, 0] = weight;
						sum += weight;
						sum += weight;
					}

					int w = (int)Math.Round(impact * Math.Pow(Math.E, 0));

					vec[mid, 0] = w;
					sum += w;

					// A sum of zero becomes 1 so that a kernel whose weights all round to zero
					// still has a non-zero divisor.
					if (sum == 0)
						sum = 1;

					// Trims the zero-weight taps from both ends: i is the first non-zero index,
					// and the central columns - 2i entries are kept; nothing is trimmed when index
					// 0 is already non-zero.
					for (int i = 0; i < columns; i++)
					{
						if (vec[i, 0] == 0)
							continue;

						if (i == 0)
							break;

						int[,] nvec = new int[columns - i - i, 1];

						for (int j = 0; j < columns - i - i; j++)
							nvec[j, 0] = vec[j + i, 0];

						vec = nvec;
						break;
					}

					obj = new ConvolutionKernel(vec, sum, 0, true);
					_gaussians[amount] = obj;
				}
			}
			finally
			{
				Monitor.Exit(typeof(GraphicsHelper));
			}

			return (ConvolutionKernel)obj;
		}

		public static void DrawShadowedString(Graphics g, string text, Font font, Brush brush, RectangleF layoutRect, Shadow shadow, StringFormat format)
		{
			if (string.IsNullOrEmpty(text))
				return;

			// The shadow is drawn as a blurred copy of the text underneath, and the text itself is
			// always drawn last on top.
			if (shadow != null && shadow.IsVisible())
			{
				SizeF size = g.MeasureString(text, font, new SizeF(layoutRect.Width, layoutRect.Height), format);

				// Half the blur is used as the padding and forced odd: blur 8 gives 4 and then 5,
				// while blur 7 gives 3.
				int padding = shadow.Blur() / 2;

				if ((padding & 1) == 0)
					padding++;

				int canvasSize = shadow.Blur();

				// The canvas adds one blur width across and two blur heights down so the blur has
				// room around the padded text.
				using (Bitmap canvas = new Bitmap((int)Math.Ceiling(layoutRect.Width + canvasSize), (int)Math.Ceiling(layoutRect.Height + canvasSize + canvasSize), PixelFormat.Format32bppArgb))
				{
					canvas.MakeTransparent(Color.White);

					using (Graphics cg = Graphics.FromImage(canvas))
					using (SolidBrush b = new SolidBrush(shadow.Color()))
					{
						// Copies the target's rendering settings so the shadow glyphs are shaped
						// like the real text.
						cg.TextRenderingHint = g.TextRenderingHint;
						cg.SmoothingMode = g.SmoothingMode;
						cg.CompositingMode = g.CompositingMode;
						cg.CompositingQuality = g.CompositingQuality;

						cg.DrawString(text, font, b, new RectangleF(padding, padding, layoutRect.Width, layoutRect.Height), format);
					}

					using (Bitmap blur = GaussianBlur(canvas, GetGaussianKernel(shadow.Blur())))
					{
						ColorMatrix cm = new ColorMatrix(_colorMatrix);

						using (ImageAttributes attributes = new ImageAttributes())
						{
							cm[3, 3] = shadow.Opacity() / 255.0F;
							attributes.ClearColorMatrix();
							attributes.SetColorMatrix(cm, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

	                        // Subtracting the padding puts the blurred glyphs back over the layout
	                        // position, shifted by the shadow offset.
	                        g.DrawImage(blur, new Rectangle((int)Math.Round(layoutRect.X + shadow.OffsetX() - padding),
	                                                    (int)Math.Round(layoutRect.Y + shadow.OffsetY() - padding),
	                                                    blur.Width, blur.Height),
	                                                    0, 0, blur.Width, blur.Height, GraphicsUnit.Pixel, attributes);
						}
					}
				}
			}

			g.DrawString(text, font, brush, layoutRect, format);
		}

		/// <summary>
		/// Returns a copy of the format with its vertical alignment taken from the row of the
		/// ContentAlignment and its horizontal alignment from the column; the input format is not
		/// changed.
		/// </summary>
		public static StringFormat ApplyLineAlignment(StringFormat format, ContentAlignment alignment)
		{
			StringFormat ret_format = new StringFormat(format);

			switch (alignment)
			{
				case ContentAlignment.TopLeft:
				case ContentAlignment.TopCenter:
				case ContentAlignment.TopRight:
					ret_format.LineAlignment = StringAlignment.Near;
					break;

				case ContentAlignment.MiddleLeft:
				case ContentAlignment.MiddleCenter:
				case ContentAlignment.MiddleRight:
					ret_format.LineAlignment = StringAlignment.Center;
					break;

				case ContentAlignment.BottomLeft:
				case ContentAlignment.BottomCenter:
				case ContentAlignment.BottomRight:
					ret_format.LineAlignment = StringAlignment.Far;
					break;
			}

			switch (alignment)
			{
				case ContentAlignment.TopCenter:
				case ContentAlignment.MiddleCenter:
				case ContentAlignment.BottomCenter:
					ret_format.Alignment = StringAlignment.Center;
					break;

				case ContentAlignment.TopLeft:
				case ContentAlignment.MiddleLeft:
				case ContentAlignment.BottomLeft:
					ret_format.Alignment = StringAlignment.Near;
					break;

				case ContentAlignment.TopRight:
				case ContentAlignment.MiddleRight:
				case ContentAlignment.BottomRight:
					ret_format.Alignment = StringAlignment.Far;
					break;
			}

			// Clears FitBlackBox and NoWrap so the returned format allows wrapping.
			ret_format.FormatFlags &= ~(StringFormatFlags.FitBlackBox | StringFormatFlags.NoWrap);

			return ret_format;
		}

		/// <summary>
		/// Adds the same amount to R, G and B and clamps each channel, keeping alpha: (200, 100,
		/// 10) shifted by 80 gives (255, 180, 90).
		/// </summary>
		public static Color ShiftBrightness(Color baseColor, int brightness)
		{
			int w = ((int)brightness) * 1000 / 1000;
			int red = baseColor.R + w;
			int green = baseColor.G + w;
			int blue = baseColor.B + w;
			byte alpha = baseColor.A;

			return Color.FromArgb(alpha, red <= 255 ? (red >= 0 ? red : 0) : 255, green <= 255 ? (green >= 0 ? green : 0) : 255, blue <= 255 ? (blue >= 0 ? blue : 0) : 255);
		}

		public static Color Lighten(Color baseColor, int amount)
		{
			int sourceR = baseColor.R;
			int sourceG = baseColor.G;
			int sourceB = baseColor.B;

			int r = RelativeLight(sourceR, amount);
			int g = RelativeLight(sourceG, amount);
			int b = RelativeLight(sourceB, amount);

			return Color.FromArgb(baseColor.A, r, g, b);
		}

		/// <summary>
		/// Scales a channel up by 255 / (255 - amount) and caps it at 255: a channel of 100 with
		/// amount 55 gives 100 * 255 / 200 = 127.
		/// </summary>
		private static byte RelativeLight(int original, int amount)
		{
			int d = original * 255 / (255 - amount);

			if (d > 255)
				return 255;
			else
				return (byte)d;
		}

		public static Color Darken(Color baseColor, int amount)
		{
			int sourceR = baseColor.R;
			int sourceG = baseColor.G;
			int sourceB = baseColor.B;

			// The amount is inverted here, so RelativeDark receives 255 - amount as its divisor.
			amount = 255 - amount;

			int r = RelativeDark(sourceR, amount);
			int g = RelativeDark(sourceG, amount);
			int b = RelativeDark(sourceB, amount);

			return Color.FromArgb(baseColor.A, r, g, b);
		}

		/// <summary>
		/// Stretches the channel's distance from 255: a channel of 100 with divisor 200 gives 255 -
		/// 255 * 155 / 200 = 255 - 197 = 58, clamped at 0.
		/// </summary>
		private static byte RelativeDark(int original, int amount)
		{
			int d = 255 - ((255 * (255 - original)) / amount);

			if (d < 0)
				return 0;
			else
				return (byte) d;
		}

		/// <summary>
		/// Draws text, and optionally an image, aligned within bounds; an optional shadow is
		/// applied to both.
		/// </summary>
		public static void DrawLabel(Graphics g, string text, Color color, Font font, ContentAlignment textAlign, int offsetx, int offsety, Image image, bool imageAboveText, Shadow shadow, Rectangle bounds, bool noWrap)
		{
			if (string.IsNullOrEmpty(text))
				return;

			if (font == null)
				throw new ArgumentNullException("font", "Must provide font");

			// An all-zero rectangle is rejected just like a missing font.
			if (bounds == RectangleF.Empty)
				throw new ArgumentNullException("bounds", "Must provide bounds");

			StringFormat textFormat = new StringFormat(StringFormat.GenericTypographic);

			// The typographic format is made unclipped, counts trailing spaces and shows hotkey
			// prefixes; wrapping stays on unless noWrap is set.
			textFormat.FormatFlags |= StringFormatFlags.NoClip | StringFormatFlags.MeasureTrailingSpaces;
			textFormat.FormatFlags &= ~(StringFormatFlags.NoWrap | StringFormatFlags.LineLimit);
			textFormat.Trimming = StringTrimming.None;
			textFormat.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.Show;

			if (noWrap)
				textFormat.FormatFlags |= StringFormatFlags.NoWrap;

			int x;
			int y;

			switch (textAlign)
			{
				case ContentAlignment.TopLeft:
					break;

				case ContentAlignment.TopCenter:
					textFormat.Alignment = StringAlignment.Center;
					break;

				case ContentAlignment.TopRight:
					textFormat.Alignment = StringAlignment.Far;
					break;

				case ContentAlignment.MiddleLeft:
					textFormat.LineAlignment = StringAlignment.Center;
					break;

				case ContentAlignment.MiddleCenter:
					textFormat.LineAlignment = StringAlignment.Center;
					textFormat.Alignment = StringAlignment.Center;
					break;

				case ContentAlignment.MiddleRight:
					textFormat.LineAlignment = StringAlignment.Center;
					textFormat.Alignment = StringAlignment.Far;
					break;

				case ContentAlignment.BottomLeft:
					textFormat.LineAlignment = StringAlignment.Far;
					break;

				case ContentAlignment.BottomCenter:
					textFormat.LineAlignment = StringAlignment.Far;
					textFormat.Alignment = StringAlignment.Center;
					break;

				case ContentAlignment.BottomRight:
					textFormat.LineAlignment = StringAlignment.Far;
					textFormat.Alignment = StringAlignment.Far;
					break;

			}

			// The caller's offset moves both the image and the text.
			bounds.Offset(offsetx, offsety);

			if (image != null)
			{
				// The measured text size is used to place the image relative to the text block.
				SizeF sz = ((!string.IsNullOrEmpty(text)) ? g.MeasureString(text, font, bounds.Size, textFormat) : SizeF.Empty);

				Size size = new Size((int)Math.Ceiling(sz.Width), (int)Math.Ceiling(sz.Height));

				x = 0;
				y = 0;

				if (!imageAboveText)
				{
					int gap = ((size.Width <= 0) ? 0 : 2);

					// Image beside the text. For MiddleCenter with bounds 200x40, text 100x20, an
					// image 16x16 and a gap of 2: x = (200 - 100 - 16) / 2 - 2 = 40 and y = (40 -
					// 16) / 2 = 12.
					switch (textAlign)
					{
						case ContentAlignment.TopLeft:
							x = 0;
							y = (size.Height - image.Height) / 2;
							break;
						case ContentAlignment.TopCenter:
							x = (bounds.Width - size.Width - image.Width) / 2 - gap;
							y = (size.Height - image.Height) / 2;
							break;
						case ContentAlignment.TopRight:
							x = bounds.Width - size.Width - image.Width - gap * 2;
							y = (size.Height - image.Height) / 2;
							break;
						case ContentAlignment.MiddleLeft:
							x = 0;
							y = (bounds.Height - image.Height) / 2;
							break;
						case ContentAlignment.MiddleCenter:
							x = (bounds.Width - size.Width - image.Width) / 2 - gap;
							y = (bounds.Height - image.Height) / 2;
							break;
						case ContentAlignment.MiddleRight:
							x = bounds.Width - size.Width - image.Width - 4;
							y = (bounds.Height - image.Height) / 2;
							break;
						case ContentAlignment.BottomLeft:
							x = 0;
							y = bounds.Height - size.Height - (image.Height - size.Height) / 2;
							break;
						case ContentAlignment.BottomCenter:
							x = (bounds.Width - size.Width - image.Width) / 2 - gap;
							y = bounds.Height - size.Height + (size.Height - image.Height) / 2;
							break;
						case ContentAlignment.BottomRight:
							x = bounds.Width - size.Width - image.Width - gap * 2;
							y = bounds.Height - size.Height + (size.Height - image.Height) / 2;
							break;
					}

					// Moves the image down by half the blur, which balances the upward bounds
					// shift applied below when a shadow is drawn.
					if (shadow != null && shadow.IsVisible())
						y += shadow.Blur() / 2;
				}
				else
				{
					switch (textAlign)
					{
						case ContentAlignment.TopLeft:
							x = (size.Width - image.Width) / 2;
							y = 0;
							break;
						case ContentAlignment.TopCenter:
							x = (bounds.Width - image.Width) / 2;
							y = 0;
							break;
						case ContentAlignment.TopRight:
							x = bounds.Width - size.Width + (size.Width - image.Width) / 2;
							y = 0;
							break;
						case ContentAlignment.MiddleLeft:
							x = (size.Width - image.Width) / 2;
							y = (bounds.Height - image.Height - size.Height) / 2;
							break;
						case ContentAlignment.MiddleCenter:
							x = (bounds.Width - image.Width) / 2;
							y = (bounds.Height - image.Height - size.Height) / 2;
							break;
						case ContentAlignment.MiddleRight:
							x = bounds.Width - size.Width + (size.Width - image.Width) / 2;
							y = (bounds.Height - image.Height - size.Height) / 2;
							break;
						case ContentAlignment.BottomLeft:
							x = (size.Width - image.Width) / 2;
							y = bounds.Height - size.Height - image.Height;
							break;
						case ContentAlignment.BottomCenter:
							x = (bounds.Width - image.Width) / 2;
							y = bounds.Height - size.Height - image.Height;
							break;
						case ContentAlignment.BottomRight:
							x = bounds.Width - size.Width + (size.Width - image.Width) / 2;
							y = bounds.Height - size.Height - image.Height;
							break;
					}
				}

				if (shadow != null && shadow.IsVisible())
				{
					// Bounds move up by half the blur; the text is drawn later within the same
					// bounds, so the shift applies to the text as well.
					bounds.Offset(0, -shadow.Blur() / 2);

					// The canvas gives the image a blur-width margin on every side; the blurred
					// copy is drawn one blur width up and left to compensate.
					using (Bitmap canvas = new Bitmap(image.Width + shadow.Blur() * 2, image.Height + shadow.Blur() * 2, PixelFormat.Format32bppArgb))
					{
						using (Graphics cg = Graphics.FromImage(canvas))
							cg.DrawImage(image, shadow.Blur(), shadow.Blur());

						// Tints the canvas in place; the return value is not needed because
						// destructive mode edits the canvas itself.
						TintBitmap(canvas, shadow.Color(), false);

						ColorMatrix cm = new ColorMatrix(_colorMatrix);

						using (ImageAttributes attributes = new ImageAttributes())
						{
							cm[3, 3] = shadow.Opacity() / 255.0F;
							attributes.ClearColorMatrix();
							attributes.SetColorMatrix(cm, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

							using (Bitmap blur = GaussianBlur(canvas, GetGaussianKernel(shadow.Blur())))
								g.DrawImage(blur, new Rectangle(bounds.X + x  - shadow.Blur() + shadow.OffsetX(), bounds.Y + y - shadow.Blur() + shadow.OffsetY(), blur.Width, blur.Height), 0, 0, blur.Width, blur.Height, GraphicsUnit.Pixel, attributes);
						}
					}
				}

				// The image is drawn after its shadow so it sits on top.
				g.DrawImage(image, bounds.X + x, bounds.Y + y);
			}

			if (image != null)
			{
				if (imageAboveText)
				{
					// Image above the text: the text area loses the image's height, moving down
					// the full height for top alignment or half of it for centre alignment.
					bounds.Height = bounds.Height - image.Height;

					switch (textFormat.LineAlignment)
					{
						case StringAlignment.Near:
							bounds.Offset(0, image.Height);
							break;
						case StringAlignment.Center:
							bounds.Offset(0, image.Height / 2);
							break;
					}
				}
				else
				{
					// Image beside the text: the text area loses the image's width; left-aligned
					// text also moves past the image plus a 4-pixel gap.
					bounds.Width = bounds.Width - image.Width;

					switch (textFormat.Alignment)
					{
						case StringAlignment.Near:
							bounds.Offset(image.Width + 4, 0);
							bounds.Width = bounds.Width - 4;
							break;
						case StringAlignment.Center:
							bounds.Offset(image.Width / 2, 0);
							break;
					}
				}
			}

			// The brush lives only for this call; DrawShadowedString draws the shadow first and
			// then the text.
			using (SolidBrush brush = new SolidBrush(color))
				DrawShadowedString(g, text, font, brush, bounds, shadow, textFormat);
		}

		/// <summary>
		/// Known colours return their name; opaque colours return #RRGGBB; otherwise the result is
		/// #RRGGBBAA, with alpha last, matching what ParseHexColor reads.
		/// </summary>
		public static string ToHexString(Color color)
		{
			if (color.IsKnownColor)
				return color.Name;
			else if (color.A == 255)
				return string.Format("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);

			return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", color.R, color.G, color.B, color.A);
		}

		public static Color ParseHexColor(string hex)
		{
			// Null gives Color.Empty; a string without a leading # is treated as a colour name.
			if (hex == null)
				return Color.Empty;

			if (hex.StartsWith("#"))
			{
				int r = int.Parse(hex.Substring(1, 2), System.Globalization.NumberStyles.HexNumber);
				int g = int.Parse(hex.Substring(3, 2), System.Globalization.NumberStyles.HexNumber);
				int b = int.Parse(hex.Substring(5, 2), System.Globalization.NumberStyles.HexNumber);
				int a = 255;

				// Only a 9-character string carries an alpha byte, so "#FF800080" gives red 255,
				// green 128, blue 0 and alpha 128.
				if (hex.Length == 9)
					a = int.Parse(hex.Substring(7, 2), System.Globalization.NumberStyles.HexNumber);

				return Color.FromArgb(a, r, g, b);
			}
			else
				return Color.FromName(hex);
		}
	}
}
