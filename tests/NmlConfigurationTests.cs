using System;
using Xunit;
using Zenvatra.MatrixLibrary.Licensing;

namespace Zenvatra.MatrixLibrary.Tests
{
    public class NmlConfigurationTests
    {
        [Fact]
        public void TheLicensingFrameworkRefusesAndNamesTheFolders()
        {
            var refusal = Assert.Throws<LicenseException>(() => new NMLicense());
            Assert.Contains(@"\Zenvatra Software\Licenses", refusal.Message);
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        [Fact]
        public void EveryAllocationMeetsTheRefusalWithoutAnInstance()
        {
            object instance = Licensed.Instance.GetValue(null);
            Licensed.Instance.SetValue(null, null);
            try
            {
                Assert.Throws<LicenseException>(() => new Vector(new double[] { 1 }));
                Assert.Throws<LicenseException>(() => new Vector(3));
                Assert.Throws<LicenseException>(() => new Matrix(2, 2));
                Assert.Throws<LicenseException>(() => new CVector(2));
                Assert.Throws<LicenseException>(() => new CMatrix(2, 2));
                Assert.Throws<LicenseException>(() => new CSparseMatrix(2, 2));
            }
            finally
            {
                Licensed.Instance.SetValue(null, instance);
            }
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        [Fact]
        public void ThreadSettingsRoundTrip()
        {
            int threads = NmlConfiguration.GetMaxThreads();
            NmlConfiguration.SetNumThreads(1);
            Assert.Equal(1, NmlConfiguration.GetMaxThreads());
            NmlConfiguration.SetNumThreads(threads);
            Assert.Equal(threads, NmlConfiguration.GetMaxThreads());
            NmlConfiguration.DynamicThreads = false;
            Assert.False(NmlConfiguration.DynamicThreads);
            NmlConfiguration.DynamicThreads = true;
            Assert.True(NmlConfiguration.DynamicThreads);
            NmlConfiguration.FreeBuffers();
        }
    }
}
