namespace Zenvatra.MatrixLibrary.Licensing
{
  // Machine code for 32-bit processes that stores processor identification data in the supplied buffer.

  internal class X86Trampoline
  {
    public X86Trampoline()
    {
    }

    /// <summary>
    /// The routine reads its buffer from the wParam stack slot and writes at offsets up to 44, so
    /// the buffer needs at least 48 bytes.
    /// </summary>
    internal static byte[] Code = new byte[]
    {
      85, 139, 236, 96, 139, 125, 16, 51, 192, 15, 162, 137, 7, 137, 95, 4,
      137, 79, 8, 137, 87, 12, 51, 192, 64, 15, 162, 137, 71, 16, 129, 227,
      255, 255, 255, 0, 137, 95, 20, 137, 79, 24, 137, 87, 28, 184, 0, 0,
      0, 128, 15, 162, 61, 1, 0, 0, 128, 114, 19, 184, 1, 0, 0, 128,
      15, 162, 137, 71, 32, 137, 95, 36, 137, 79, 40, 137, 87, 44, 97, 51,
      192, 201, 194, 16, 0
    };
  }
}
