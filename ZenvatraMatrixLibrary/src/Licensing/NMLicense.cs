using System;
using System.ComponentModel;

namespace Zenvatra.MatrixLibrary.Licensing
{
  [LicenseProvider(typeof(ContextProvider))]
  public class NMLicense
  {
    LicenseData licenseData;

    public NMLicense()
    {
      LicenseLocationList mgr = new LicenseLocationList();
      mgr.a(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Zenvatra Software\Licenses");
      mgr.a(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Zenvatra Software\Licenses");
      mgr.a(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) + @"\Zenvatra Software\Licenses");
      // On a 32-bit system this variable is unset, so the path becomes a rooted "\Zenvatra
      // Software\Licenses" folder.
      string x = Environment.GetEnvironmentVariable("CommonProgramFiles(x86)");
      mgr.a(x + @"\Zenvatra Software\Licenses");
      // The search folders are added before the lookup, so their order here is the order passed to
      // the provider.
      licenseData = ContextProvider.A(null, typeof(NMLicense), mgr);
    }

    ~NMLicense()
    {
      // Finalizers run on the finalizer thread and in no fixed order, so licenseData may already
      // be finalized when this runs. It is null when the provider refused the licence.
      licenseData?.Dispose();
    }

    public string Location
    {
      get
      {
        return licenseData.b().C();
      }
    }

    public string Type
    {
      get
      {
        return licenseData.F();
      }
    }

    public string Organization
    {
      get
      {
        return licenseData.d();
      }
    }

    public string UserName
    {
      get
      {
        return licenseData.D();
      }
    }

    public bool IsTrial
    {
      get
      {
        return licenseData.G();
      }
    }
  }
}
