// Example: uses the library as a script would, on the stand-in device of stubs/COMMIFNet and the
// sample configuration in src/Config.
using System;

namespace ZalteVan.COMMIFNet.TestLibrary.Example
{
    public static class Program
    {
        public static void Main()
        {
            TestLib lib = new TestLib();
            // The stand-in device reports the sample configuration's chip and firmware.
            lib.CommAdapter.Device.ICCode = 0x2D;
            lib.CommAdapter.Device.FirmwareId = "SAMPLE";
            lib.CommAdapter.Device.SWInterfaceVersion = 1;
            lib.InitDevice();
            Console.WriteLine("Platform " + lib.CurrentDSPPlatform + ", application " + lib.CurrentApplication);

            string[] names = { "CTRL.GAIN", "CTRL.CH2_GAIN", "APP.NAME0", "APP.OUTGAIN" };
            string[] values = { "2.5", "77", "Z", "-6" };
            for (int i = 0; i < names.Length; i++)
            {
                Location loc = lib.Locations[names[i]];
                loc.ConvertedValue = values[i];
                loc.Selected = true;
            }
            lib.WriteLocations(false);

            // Forget the values, then read them back from the device.
            foreach (Location loc in lib.SelectedLocations)
                loc.Value = 0;
            lib.ReadLocations(false);
            foreach (Location loc in lib.SelectedLocations)
                Console.WriteLine(loc.Name + " = " + loc.ConvertedValue + " (0x" + loc.Value.ToString("X5") + ")");

            Command echo = lib.Commands["Echo"];
            echo.DataFields["VALUE"].Value = 0x12345;
            echo.Write();
            echo.Reset();
            echo.Read();
            Console.WriteLine("Echo read back 0x" + echo.DataFields["VALUE"].Value.ToString("X5"));
        }
    }
}
