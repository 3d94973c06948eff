/// <summary>
/// Lazily creates one shared object. CompareExchange stores only the first instance when threads
/// race, so every caller reads that same one.
/// </summary>
internal class LocObject
{
    static object _default = null;
    public static object Default
    {
        get
        {
            if (_default == null)
                System.Threading.Interlocked.CompareExchange(ref _default, new object(), null);
            return _default;
        }
    }
}
