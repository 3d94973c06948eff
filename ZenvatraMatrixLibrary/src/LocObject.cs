/// <summary>
/// Holds one shared object instance.
/// </summary>
internal class LocObject
{
    static object _o = null;
    public static object Default
    {
        get
        {
            // The object is created on the first read of Default, and later reads return that same
            // instance.
            if (_o == null)
                System.Threading.Interlocked.CompareExchange(ref _o, new object(), null);
            return _o;
        }
    }
}
