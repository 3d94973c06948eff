/*
 * Picture box that can paint its background as the matching slice of its BackgroundImage, so it
 * looks see-through over a form that shows the same image.
 */
using System;
using System.CodeDom.Compiler;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Zenvatra.MatrixLibrary.Licensing
{
	[Serializable]
	internal class IconPictureBox : PictureBox
	{
		private bool useParentBackground;

		public IconPictureBox()
			: base()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			BackgroundImageLayout = ImageLayout.None;
		}

		public bool UseParentBackground
		{
			get
			{
				return useParentBackground;
			}
			set
			{
				useParentBackground = value;
				Invalidate();
			}
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			if (BackgroundImage != null && useParentBackground)
			{
				// Sums Left and Top up the parent chain, stopping before the Form, to get the
				// control's offset in form coordinates; at (10,5) inside a panel at (20,30), the
				// slice starts at (30,35).
				int left = Left;
				int top = Top;
				Control control = Parent;
				while (control != null && !(control is Form))
				{
					left += control.Left;
					top += control.Top;
					control = control.Parent;
				}

				e.Graphics.DrawImage(BackgroundImage, 0, 0, new Rectangle(left, top, Width, Height), GraphicsUnit.Pixel);
			}
			else
			{
				base.OnPaintBackground(e);
			}
		}
	}
}
