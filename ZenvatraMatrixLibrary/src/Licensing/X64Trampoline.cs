namespace Zenvatra.MatrixLibrary.Licensing
{
  // Machine code for 64-bit processes that stores processor identification data in the supplied buffer.

  internal class X64Trampoline
  {
    public X64Trampoline()
    {
    }

    /// <summary>
    /// The buffer address arrives in the register for the third argument and words are stored at
    /// offsets 0 to 44, so the buffer needs at least 48 bytes.
    /// </summary>
    internal static byte[] Code = new byte[]
    {
      83, 72, 51, 192, 15, 162, 65, 137, 0, 65, 137, 88, 4, 65, 137, 72,
      8, 65, 137, 80, 12, 72, 51, 192, 72, 255, 192, 15, 162, 65, 137, 64,
      16, 72, 129, 227, 255, 255, 255, 0, 65, 137, 88, 20, 65, 137, 72, 24,
      65, 137, 80, 28, 72, 184, 0, 0, 0, 128, 0, 0, 0, 0, 15, 162,
      72, 61, 1, 0, 0, 128, 114, 28, 72, 184, 1, 0, 0, 128, 0, 0,
      0, 0, 15, 162, 65, 137, 64, 32, 65, 137, 88, 36, 65, 137, 72, 40,
      65, 137, 80, 44, 72, 51, 192, 72, 255, 192, 91, 195
    };
  }
}
