/*
 * Tests the library's text and hex file handling against an emulated setup that LibraryTest
 * provides as Lib and a scratch Folder. Named control values are saved, reloaded and set from a
 * configurator header. EEPROM and OTP pages are read from and written to hex files, either by path
 * or from a reader. Each load path is also fed one bad line, and the FileFormatError must name
 * that line.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace ZalteVan.COMMIFNet.TestLibrary.Tests
{
    public class FileTests : LibraryTest
    {
        /// <summary>
        /// Every test reads or writes Lib.Locations, so the first DSP platform and application are
        /// loaded before each test runs.
        /// </summary>
        public FileTests()
        {
            Lib.DSPPlatforms[0].Load();
            Lib.Applications[0].Load();
        }

        [Fact]
        public void SavedValuesLoadBack()
        {
            string file = Path.Combine(Folder, "values.txt");
            Lib.SaveValuesToFile(file);
            // Each location is saved as one NAME=0x line, and GAIN must show its starting value.
            Assert.Contains("CTRL.GAIN=0x00180", File.ReadAllLines(file));
            uint[] saved = Lib.Locations.Select(l => l.Value).ToArray();
            // Overwriting every value makes the later equality prove that the values came back
            // from the file.
            foreach (Location loc in Lib.Locations)
                loc.Value = 0x12345;
            Lib.LoadValuesFromFile(file);
            Assert.Equal(saved, Lib.Locations.Select(l => l.Value));
        }

        /// <summary>
        /// Each text has a good first line and a bad second one: first a location name that does
        /// not exist, then a value that is not hex.
        /// </summary>
        [Theory]
        [InlineData("CTRL.GAIN=0x1\nCTRL.NOPE=0x1\n")]
        [InlineData("CTRL.GAIN=0x1\nCTRL.MODE=0xZZ\n")]
        public void ValuesFileErrorsNameTheLine(string text)
        {
            FileFormatError error = Assert.Throws<FileFormatError>(() => Lib.LoadValuesFromFile(Write("values.txt", text)));
            Assert.Contains("Line 2:", error.Message);
        }

        [Fact]
        public void ConfiguratorHeaderSetsTheNamedLocations()
        {
            // Only GAIN and MODE are checked. The comment line, the UNKNOWN define and the include
            // must be passed over without an error, and each define name gets the CTRL. prefix.
            string file = Write("config.h", "// generated\n#define GAIN 0x200\n#define MODE 3\n#define UNKNOWN 5\n#include <x.h>\n");
            Lib.LoadConfiguratorHeader("CTRL", file);
            Assert.Equal(0x200u, Lib.Locations["CTRL.GAIN"].Value);
            Assert.Equal(3u, Lib.Locations["CTRL.MODE"].Value);
        }

        [Fact]
        public void SavedEEPROMPagesLoadBackInEachForm()
        {
            TestLibHelper helper = new TestLibHelper();
            byte[] low = Enumerable.Range(0, 128).Select(i => (byte)i).ToArray();
            byte[] high = Enumerable.Range(0, 128).Select(i => (byte)(255 - i)).ToArray();
            // The two pages meet at the 64K boundary, because 0xFF80 + 128 = 0x10000.
            EEPROMPageCollection pages = new EEPROMPageCollection { helper.CreateEEPROMPage(0xFF80, low), helper.CreateEEPROMPage(0x10000, high) };
            string file = Path.Combine(Folder, "pages.hex");
            Lib.SaveEEPROMPages(file, pages);
            string[] lines = File.ReadAllLines(file);
            // This is the Intel HEX extended linear address record for upper word 0x0001, which
            // the file needs once addresses pass 0xFFFF. The last line must be the end-of-file
            // record.
            Assert.Contains(":020000040001F9", lines);
            Assert.Equal(":00000001FF", lines.Last());

            // Every load overload must give the same two pages, and an EEPROM size of 0x20000
            // still covers both of them.
            EEPROMPageCollection[] loaded =
            {
                Lib.LoadEEPROMPages(file, 128),
                Lib.LoadEEPROMPages(file, 128, 0x20000),
                Lib.LoadEEPROMPages(file, new StringReader(File.ReadAllText(file)), 128),
                Lib.LoadEEPROMPages(file, new StringReader(File.ReadAllText(file)), 128, 0x20000),
            };
            foreach (EEPROMPageCollection read in loaded)
            {
                Assert.Equal(new uint[] { 0xFF80, 0x10000 }, read.Select(p => p.Address));
                Assert.Equal(low, read[0].Data);
                Assert.Equal(high, read[1].Data);
            }
        }

        [Fact]
        public void EEPROMPagesFromAReaderStopAfterTheEndRecord()
        {
            // The two bytes at 0x11 fall in the 16-byte page that starts at 0x10, and the page's
            // other bytes stay 0xFF. Reading stops at the end record, so REST is left unread.
            StringReader reader = new StringReader(":02001100AABB88\n:00000001FF\nREST\n");
            EEPROMPage page = Assert.Single(Lib.LoadEEPROMPages("pages", reader, 16));
            Assert.Equal(0x10u, page.Address);
            Assert.Equal(new byte[] { 0xFF, 0xAA, 0xBB, 0xFF }, page.Data.Take(4));
            Assert.Equal(16, page.Data.Length);
            Assert.Equal("REST", reader.ReadLine());
        }

        /// <summary>
        /// The first record differs from the accepted one only in its checksum byte. The second is
        /// valid, but its page at 0x10..0x1F lies past an EEPROM size of 0x12.
        /// </summary>
        [Theory]
        [InlineData(":02001100AABB89\n:00000001FF\n", 0x1000)]
        [InlineData(":02001100AABB88\n:00000001FF\n", 0x12)]
        public void EEPROMPageFileErrorsNameTheLine(string text, int eeSize)
        {
            FileFormatError error = Assert.Throws<FileFormatError>(() => Lib.LoadEEPROMPages(Write("bad.hex", text), 16, eeSize));
            Assert.Contains("Line 1:", error.Message);
        }

        [Fact]
        public void OTPPagesAreOneARecord()
        {
            // Each 8-byte record becomes its own OTP page. Data reads the bytes little-endian, so
            // 11 22 … 88 gives 0x8877665544332211.
            string file = Write("otp.hex", ":080000000102030405060708D4\n:0800080011223344556677888C\n:00000001FF\n");
            OTPPageCollection pages = Lib.LoadOTPPages(file, null);
            Assert.Equal(new uint[] { 0, 8 }, pages.Select(p => p.Address));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, pages[0].DataArray);
            Assert.Equal(0x8877665544332211ul, pages[1].Data);

            // A four-byte record cannot fill a page, so it must be rejected.
            StringReader shortRecord = new StringReader(":0400100001020304E2\n:00000001FF\n");
            Assert.Throws<FileFormatError>(() => Lib.LoadOTPPages("otp", shortRecord));
        }
    }
}
