/*
 * Lazily builds and caches a fixed set of System.Drawing images and one icon from byte arrays held
 * in static readonly fields. Each public getter checks its cache field, decodes the matching byte
 * array through a MemoryStream on the first call, and returns the same cached object on every
 * later call. The image getters copy the decoded picture into a new Bitmap before the stream is
 * disposed. The icon getter builds its icon straight from the stream instead. The class has no
 * instance state, and each getter has its own independent pair of byte array and cache field.
 */
using System.IO;
using System.Drawing;
using System.Resources;

namespace Zenvatra.MatrixLibrary.Licensing
{
	internal sealed partial class ImageResources
	{
		/// <summary>
		/// Cache fields, one per getter: each starts null, is set by the first call to its getter
		/// that succeeds, and is then returned unchanged by every later call.
		/// </summary>
		static System.Drawing.Image firstImage;
		static System.Drawing.Image secondImage;
		static System.Drawing.Image thirdImage;
		static System.Drawing.Image fourthImage;
		static System.Drawing.Image fifthImage;
		static System.Drawing.Image sixthImage;
		static System.Drawing.Image seventhImage;
		static System.Drawing.Image eighthImage;
		static System.Drawing.Image ninthImage;
		static System.Drawing.Image tenthImage;
		static System.Drawing.Image eleventhImage;
		static System.Drawing.Image twelfthImage;
		static System.Drawing.Image thirteenthImage;
		static System.Drawing.Icon icon;
		static System.Drawing.Image fourteenthImage;
		static System.Drawing.Image fifteenthImage;

		/// <summary>
		/// Private so the class cannot be instantiated; every member is static.
		/// </summary>
		private ImageResources()
		{
		}

		/// <summary>
		/// Returns a shared instance rather than a fresh copy, so a caller that disposes or edits
		/// the returned image changes what every later caller gets.
		/// </summary>
		public static System.Drawing.Image FirstImage()
		{
			// If decoding throws, the field is never assigned, so it stays null and the next call
			// tries to decode again.
			if (firstImage == null)
			{
				// The MemoryStream wraps the byte array without reading it in advance; a null
				// array makes this constructor throw ArgumentNullException.
				using (MemoryStream memoryStream = new MemoryStream(FirstImageBytes))
				{
					// Image.FromStream needs its stream kept open for as long as the image lives,
					// so the decoded picture is copied into a new Bitmap of the same size. The
					// copy stays valid after the using blocks dispose the decoded picture and the
					// memory stream.
					using (System.Drawing.Image image = System.Drawing.Image.FromStream(memoryStream))
						firstImage = new System.Drawing.Bitmap(image, image.Size);
				}
			}
			return firstImage;
		}

		/// <summary>
		/// Same steps as FirstImage, using SecondImageBytes and the secondImage cache.
		/// </summary>
		public static System.Drawing.Image SecondImage()
		{
			if (secondImage == null)
			{
				using (MemoryStream memoryStream = new MemoryStream(SecondImageBytes))
				{
					using (System.Drawing.Image image = System.Drawing.Image.FromStream(memoryStream))
						secondImage = new System.Drawing.Bitmap(image, image.Size);
				}
			}
			return secondImage;
		}

		public static System.Drawing.Image ThirdImage()
		{
			if (thirdImage == null)
			{
				using (MemoryStream memoryStream = new MemoryStream(ThirdImageBytes))
				{
					using (System.Drawing.Image image = System.Drawing.Image.FromStream(memoryStream))
						thirdImage = new System.Drawing.Bitmap(image, image.Size);
				}
			}
			return thirdImage;
		}

		public static System.Drawing.Image FourthImage()
		{
			if (fourthImage == null)
			{
				using (MemoryStream memoryStream = new MemoryStream(FourthImageBytes))
				{
					using (System.Drawing.Image image = System.Drawing.Image.FromStream(memoryStream))
						fourthImage = new System.Drawing.Bitmap(image, image.Size);
				}
			}
			return fourthImage;
		}

		public static System.Drawing.Image FifthImage()
		{
			if (fifthImage == null)
			{
				using (MemoryStream memoryStream = new MemoryStream(FifthImageBytes))
				{
					using (System.Drawing.Image image = System.Drawing.Image.FromStream(memoryStream))
						fifthImage = new System.Drawing.Bitmap(image, image.Size);
				}
			}
			return fifthImage;
		}

		public static System.Drawing.Image SixthImage()
		{
			if (sixthImage == null)
			{
				using (MemoryStream memoryStream = new MemoryStream(SixthImageBytes))
				{
					using (System.Drawing.Image image = System.Drawing.Image.FromStream(memoryStream))
						sixthImage = new System.Drawing.Bitmap(image, image.Size);
				}
			}
			return sixthImage;
		}

		/// <summary>
		/// Same pattern again: the first call decodes SeventhImageBytes into a Bitmap copy, and
		/// later calls return the cached copy.
		/// </summary>
		public static System.Drawing.Image SeventhImage()
		{
			if (seventhImage == null)
			{
				using (MemoryStream memoryStream = new MemoryStream(SeventhImageBytes))
				{
					using (System.Drawing.Image image = System.Drawing.Image.FromStream(memoryStream))
						seventhImage = new System.Drawing.Bitmap(image, image.Size);
				}
			}
			return seventhImage;
		}

		public static System.Drawing.Image EighthImage()
		{
			if (eighthImage == null)
			{
				using (MemoryStream memoryStream = new MemoryStream(EighthImageBytes))
				{
					using (System.Drawing.Image image = System.Drawing.Image.FromStream(memoryStream))
						eighthImage = new System.Drawing.Bitmap(image, image.Size);
				}
			}
			return eighthImage;
		}

		public static System.Drawing.Image NinthImage()
		{
			if (ninthImage == null)
			{
				using (MemoryStream memoryStream = new MemoryStream(NinthImageBytes))
				{
					using (System.Drawing.Image image = System.Drawing.Image.FromStream(memoryStream))
						ninthImage = new System.Drawing.Bitmap(image, image.Size);
				}
			}
			return ninthImage;
		}

		public static System.Drawing.Image TenthImage()
		{
			if (tenthImage == null)
			{
				using (MemoryStream memoryStream = new MemoryStream(TenthImageBytes))
				{
					using (System.Drawing.Image image = System.Drawing.Image.FromStream(memoryStream))
						tenthImage = new System.Drawing.Bitmap(image, image.Size);
				}
			}
			return tenthImage;
		}

		public static System.Drawing.Image EleventhImage()
		{
			if (eleventhImage == null)
			{
				using (MemoryStream memoryStream = new MemoryStream(EleventhImageBytes))
				{
					using (System.Drawing.Image image = System.Drawing.Image.FromStream(memoryStream))
						eleventhImage = new System.Drawing.Bitmap(image, image.Size);
				}
			}
			return eleventhImage;
		}

		public static System.Drawing.Image TwelfthImage()
		{
			if (twelfthImage == null)
			{
				using (MemoryStream memoryStream = new MemoryStream(TwelfthImageBytes))
				{
					using (System.Drawing.Image image = System.Drawing.Image.FromStream(memoryStream))
						twelfthImage = new System.Drawing.Bitmap(image, image.Size);
				}
			}
			return twelfthImage;
		}

		public static System.Drawing.Image ThirteenthImage()
		{
			if (thirteenthImage == null)
			{
				using (MemoryStream memoryStream = new MemoryStream(ThirteenthImageBytes))
				{
					using (System.Drawing.Image image = System.Drawing.Image.FromStream(memoryStream))
						thirteenthImage = new System.Drawing.Bitmap(image, image.Size);
				}
			}
			return thirteenthImage;
		}

		/// <summary>
		/// The only getter that builds an icon rather than an image; it has the same lazy check but
		/// no Bitmap copy.
		/// </summary>
		public static System.Drawing.Icon Icon()
		{
			if (icon == null)
			{
				using (MemoryStream memoryStream = new MemoryStream(IconBytes))
				{
					// The Icon is constructed directly from the stream, and the using block
					// disposes the stream as soon as the constructor returns.
					icon = new System.Drawing.Icon(memoryStream);
				}
			}
			return icon;
		}

		public static System.Drawing.Image FourteenthImage()
		{
			if (fourteenthImage == null)
			{
				using (MemoryStream memoryStream = new MemoryStream(FourteenthImageBytes))
				{
					using (System.Drawing.Image image = System.Drawing.Image.FromStream(memoryStream))
						fourteenthImage = new System.Drawing.Bitmap(image, image.Size);
				}
			}
			return fourteenthImage;
		}

		/// <summary>
		/// Follows the same decode, copy and cache steps as the other image getters, reading
		/// FifteenthImageBytes.
		/// </summary>
		public static System.Drawing.Image FifteenthImage()
		{
			if (fifteenthImage == null)
			{
				using (MemoryStream memoryStream = new MemoryStream(FifteenthImageBytes))
				{
					using (System.Drawing.Image image = System.Drawing.Image.FromStream(memoryStream))
						fifteenthImage = new System.Drawing.Bitmap(image, image.Size);
				}
			}
			return fifteenthImage;
		}

		/// <summary>
		/// The source data for the getters; readonly static fields can be assigned only in a static
		/// initializer or the static constructor of this class, and a getter reads its array only
		/// while its cache field is null.
		/// </summary>
		internal static readonly byte[] FirstImageBytes;
		internal static readonly byte[] SecondImageBytes;
		internal static readonly byte[] ThirdImageBytes;
		internal static readonly byte[] FourthImageBytes;
		internal static readonly byte[] FifthImageBytes;
		internal static readonly byte[] SixthImageBytes;
		internal static readonly byte[] SeventhImageBytes;
		internal static readonly byte[] EighthImageBytes;
		internal static readonly byte[] NinthImageBytes;
		internal static readonly byte[] TenthImageBytes;
		internal static readonly byte[] EleventhImageBytes;
		internal static readonly byte[] TwelfthImageBytes;
		internal static readonly byte[] ThirteenthImageBytes;
		/// <summary>
		/// Read only by Icon(), which passes it to the System.Drawing.Icon constructor rather than
		/// to Image.FromStream, so its contents have to be icon data.
		/// </summary>
		internal static readonly byte[] IconBytes;
		internal static readonly byte[] FourteenthImageBytes;
		internal static readonly byte[] FifteenthImageBytes;
	}
}
