using System.IO;
using PlatformTransmitCom;
using Xunit;

// The manager keeps its folder, ini path, last error, instance count and order registry in static
// fields, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PlatformTransmitCom.Tests
{
    internal static class TestFolder
    {
        // Points the shared folder and ini path at an emptied temporary folder. A manager's
        // constructor sets both again, so call this after the managers are made.
        public static void Use()
        {
            string sFolder = Path.Combine(Path.GetTempPath(), "PlatformTransmitCom.Tests");
            if (Directory.Exists(sFolder))
                Directory.Delete(sFolder, true);
            Directory.CreateDirectory(sFolder);
            PlatformTransmitComManager.msFolder = sFolder;
            PlatformTransmitComManager.msIniFile = Path.Combine(sFolder, "PlatformTransmitConfig.ini");
        }
    }
}
