using System;
using System.IO;
using System.Reflection;
using Xunit;
using ZalteVan.COMMIFNet;

// Tests share TestLib's static data types and preferences, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZalteVan.COMMIFNet.TestLibrary.Tests
{
    /// <summary>
    /// A library on the shipped Config and the stand-in adapter, with a temporary folder for the
    /// files a test needs.
    /// </summary>
    public abstract class LibraryTest : IDisposable
    {
        protected TestLib Lib = new TestLib();
        protected string Folder = Directory.CreateTempSubdirectory().FullName;

        protected EmulatedDevice Device { get { return Lib.CommAdapter.Device; } }

        /// <summary>
        /// Lets the stand-in device report the sample platform and application, and connects.
        /// </summary>
        protected void Connect()
        {
            Device.ICCode = 0x2D;
            Device.FirmwareId = "SAMPLE";
            Device.SWInterfaceVersion = 1;
            Lib.InitDevice();
        }

        protected string Write(string name, string text)
        {
            string path = Path.Combine(Folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Loads a config folder that holds the shipped files and the given one.
        /// </summary>
        protected void LoadConfig(string xml)
        {
            string config = Directory.CreateDirectory(Path.Combine(Folder, "config")).FullName;
            foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Config")))
                File.Copy(file, Path.Combine(config, Path.GetFileName(file)));
            File.WriteAllText(Path.Combine(config, "test.xml"), "<TestLibConfig>" + xml + "</TestLibConfig>");
            Lib.LoadConfig(config);
        }

        public void Dispose()
        {
            foreach (PropertyInfo property in typeof(GlobalPreferences).GetProperties())
                property.SetValue(TestLib.GlobalPreferences, property.GetValue(new GlobalPreferences()));
            Directory.Delete(Folder, true);
        }
    }
}
