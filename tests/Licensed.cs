using System.Reflection;
using System.Runtime.Serialization;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zenvatra.MatrixLibrary.Tests
{
    /// <summary>
    /// Tests begin behind the licence check: the stand-in licensing framework refuses, so the
    /// test code itself puts a configuration into NmlConfiguration's private static field.
    /// </summary>
    internal static class Licensed
    {
        internal static readonly FieldInfo Instance =
            typeof(NmlConfiguration).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static);

        /// <summary>
        /// The native memory the library holds once every finalizer that was due has run.
        /// </summary>
        internal static long SettledMemory()
        {
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            return NmlConfiguration.TotalMemory;
        }

        internal static void Begin()
        {
            if (Instance.GetValue(null) == null)
                Instance.SetValue(null, FormatterServices.GetUninitializedObject(typeof(NmlConfiguration)));
        }
    }
}
