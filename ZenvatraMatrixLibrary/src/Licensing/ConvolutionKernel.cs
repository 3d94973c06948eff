/*
 * Holds a grid of integer weights with a factor, an offset, its row and column counts and a
 * symmetry flag. The static constructor builds five preset 3x3 kernels once, and every field is
 * readonly even though the Values array is shared by reference.
 */
namespace Zenvatra.MatrixLibrary.Licensing
{
	internal struct ConvolutionKernel
	{
		public readonly int[,] Values;

		public readonly int Factor;

		public readonly int Offset;

		public readonly int Rows;

		public readonly int Columns;

		public readonly bool IsSymmetrical;

		public static readonly ConvolutionKernel Identity;

		public static readonly ConvolutionKernel Blur;

		public static readonly ConvolutionKernel Sharpen;

		public static readonly ConvolutionKernel EdgeDetect;

		public static readonly ConvolutionKernel PrewittHorizontal;

		public ConvolutionKernel(int[,] matrix, int factor, int offset)
		{
			Values = matrix;
			Factor = factor;
			Offset = offset;
			// GetUpperBound plus one gives the length of each dimension of a zero-based array, so
			// a 3x3 grid yields Rows 3 and Columns 3.
			Rows = matrix.GetUpperBound(0) + 1;
			Columns = matrix.GetUpperBound(1) + 1;
			IsSymmetrical = false;
		}

		public ConvolutionKernel(int[,] matrix, int factor, int offset, bool isSymmetrical)
		{
			Values = matrix;
			Factor = factor;
			Offset = offset;
			Rows = matrix.GetUpperBound(0) + 1;
			Columns = matrix.GetUpperBound(1) + 1;
			IsSymmetrical = isSymmetrical;
		}

		public ConvolutionKernel(ConvolutionKernel matrix)
		{
			// Values is an array reference, so a copy or Clone shares the same weights with its
			// source, and changing one element shows in both.
			Values = matrix.Values;
			Factor = matrix.Factor;
			Offset = matrix.Offset;
			Rows = matrix.Rows;
			Columns = matrix.Columns;
			IsSymmetrical = matrix.IsSymmetrical;
		}

		public ConvolutionKernel Clone()
		{
			return new ConvolutionKernel(this);
		}

		/// <summary>
		/// Each preset's factor equals the sum of its weights: Identity 1, Blur 9, Sharpen 11-8=3;
		/// EdgeDetect and PrewittHorizontal weights sum to 0 and use offset 127.
		/// </summary>
		static ConvolutionKernel()
		{
			ConvolutionKernel.Identity = new ConvolutionKernel(new int[,]
				{
					{ 0, 0, 0 },
					{ 0, 1, 0 },
					{ 0, 0, 0 }
				}, 1, 0);
			ConvolutionKernel.Blur = new ConvolutionKernel(new int[,]
				{
					{ 1, 1, 1 },
					{ 1, 1, 1 },
					{ 1, 1, 1 }
				}, 9, 0);
			ConvolutionKernel.Sharpen = new ConvolutionKernel(new int[,]
				{
					{ 0, -2, 0 },
					{ -2, 11, -2 },
					{ 0, -2, 0 }
				}, 3, 0);
			ConvolutionKernel.EdgeDetect = new ConvolutionKernel(new int[,]
				{
					{ -1, 0, -1 },
					{ 0, 4, 0 },
					{ -1, 0, -1 }
				}, 1, 127);
			ConvolutionKernel.PrewittHorizontal = new ConvolutionKernel(new int[,]
				{
					{ 1, 1, 1},
					{ 0, 0, 0 },
					{ -1, -1, -1 }
				}, 1, 127);
		}
	}
}
