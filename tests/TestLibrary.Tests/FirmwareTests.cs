/*
 * Runs firmware operations on a connected emulated Device and then checks the device's own state
 * afterwards. The operations covered are locking and unlocking, resets, EEPROM and flash writes,
 * dump and restore, GFW image loading and download, and plug-in discovery. Lock, which several
 * tests call, sets the device key and confirms that access then fails. Each overload of unlock,
 * reset, write and download must reach the same device state. Device.LastEEPROMWrite holds the
 * address, page size, model, flag and clock speed of the latest write, in that order.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace ZalteVan.COMMIFNet.TestLibrary.Tests
{
    /// <summary>
    /// A firmware updater plug-in, for LoadFirmwareUpdater to find in this assembly.
    /// </summary>
    public class SampleUpdater : IFirmwareUpdater
    {
        public TestLib TestLib { get; set; }
        /// <summary>
        /// The loader is expected to fill TestLib. These methods throw because only finding the
        /// type is tested.
        /// </summary>
        public UpdateInfoCollection GetCompatibleUpdates() { throw new NotSupportedException(); }
        public IUpdateInfo FindNewestUpdate(UpdateInfoCollection compatibleUpdates) { throw new NotSupportedException(); }
        public void UpdateFirmware(IUpdateInfo version) { throw new NotSupportedException(); }
    }

    public class FirmwareTests : LibraryTest
    {
        /// <summary>
        /// A GFW image template whose {0} takes the IC code. The EEPROM section has one 4-byte
        /// record at 0x10, and the OTP section has one 8-byte record.
        /// </summary>
        private const string Image = "Version=3\nPlatform=0x10\nICCode={0}\nEESize=0x20000\nEEPageSize=64\nBootloaderVersion=2\n\n"
            + "[EEPROM]\n:0400100001020304E2\n:00000001FF\n[OTP]\n:080000000102030405060708D4\n:00000001FF\n";

        /// <summary>
        /// The key every test locks the device with.
        /// </summary>
        private static readonly byte[] Key = { 0x01, 0x02, 0xA3, 0xF4 };

        public FirmwareTests()
        {
            Connect();
        }

        /// <summary>
        /// Locking is checked straight away, so a later successful read proves that an unlock
        /// worked.
        /// </summary>
        private void Lock()
        {
            Device.Key = Key;
            Assert.Throws<InvalidOperationException>(() => Lib.ReadControlBus(0, 0, 1));
        }

        [Fact]
        public void UnlockDeviceOpensALockedDevice()
        {
            Lock();
            // This key differs from Key only in its last byte, so the device stays locked and the
            // next read still fails.
            Lib.UnlockDevice(new byte[] { 0x01, 0x02, 0xA3, 0xF5 });
            Assert.Throws<InvalidOperationException>(() => Lib.ReadEEPROMPages(16, 16));
            Lib.UnlockDevice(Key);
            Lib.ReadControlBus(0, 0, 1);

            Lock();
            // The same bytes as Key, written as a hex string.
            Lib.UnlockDevice("0102A3F4");
            Lib.ReadControlBus(0, 0, 1);

            Lock();
            byte[] key = Key;
            Lib.UnlockDevice_VB(ref key);
            Lib.ReadControlBus(0, 0, 1);
        }

        [Fact]
        public void ResetDeviceRestartsInTheProgramAfterUnlocking()
        {
            // Device.Program records the program number passed to the latest reset.
            Lib.ResetDevice(7);
            Assert.Equal(7u, Device.Program);
            Lock();
            // The reset overloads that take a key unlock the device as well, so the read that
            // follows succeeds.
            Lib.ResetDevice(Key, 8);
            Assert.Equal(8u, Device.Program);
            Lib.ReadControlBus(0, 0, 1);

            byte[] key = Key;
            Lock();
            Lib.ResetDevice_VB(ref key, 9);
            Lib.ReadControlBus(0, 0, 1);
            Lock();
            Lib.ResetDevice("0102A3F4", 10u);
            Lib.ReadControlBus(0, 0, 1);
            Lock();
            Lib.ResetDevice_VB("0102A3F4", 11);
            Lib.ReadControlBus(0, 0, 1);
            Assert.Equal(11u, Device.Program);
            // The five resets are the ones with program numbers 7 to 11.
            Assert.Equal(5, Device.ResetCount);
        }

        [Fact]
        public void EEPROMPagesReadAndWriteOnTheDevice()
        {
            Device.EEPROM[299] = 0x5A;
            // 300 bytes split into 128-byte pages give pages at 0, 128 and 256. The last page
            // holds 300 − 256 = 44 bytes, so index 299 becomes byte 43 of that page.
            EEPROMPageCollection read = Lib.ReadEEPROMPages(128, 300);
            Assert.Equal(new uint[] { 0, 128, 256 }, read.Select(p => p.Address));
            Assert.Equal(44, read[2].Data.Length);
            Assert.Equal(0x5A, read[2].Data[43]);

            EEPROMPageCollection pages = new EEPROMPageCollection { new EEPROMPage(0x40, new byte[] { 1, 2 }) };
            Lib.WriteEEPROMPages(pages, 64);
            // The address written is the page address plus the offset, which defaults to 0. For
            // the next write that is 0x40 + 0x100 = 0x140, and the fourth field is the bool
            // argument as 0 or 1.
            Assert.Equal(new[] { 0x40, 64, 0, 0, 0 }, Device.LastEEPROMWrite);
            Lib.WriteEEPROMPages(pages, 64, 0x100, true, EEPROMModel.AT24C1024);
            Assert.Equal(new[] { 0x140, 64, (int)EEPROMModel.AT24C1024, 1, 0 }, Device.LastEEPROMWrite);
            Lib.WriteEEPROMPages(pages, 64, 0x200, false, EEPROMModel.MC24XX1025, SPIClockSpeed.DCLK_DIV_4);
            Assert.Equal(new[] { 0x240, 64, (int)EEPROMModel.MC24XX1025, 0, (int)SPIClockSpeed.DCLK_DIV_4 }, Device.LastEEPROMWrite);
            Assert.Equal(new byte[] { 1, 2 }, Device.EEPROM[0x240..0x242]);
        }

        [Fact]
        public void VerifyNVMWritesCatchesAPageThatDidNotLand()
        {
            // The device's pages are smaller than the pages written, so each write wraps.
            Device.EEPROMPageSize = 64;
            EEPROMPageCollection pages = new EEPROMPageCollection { new EEPROMPage(0x80, Enumerable.Repeat((byte)7, 128).ToArray()) };
            // Without verification, the wrapped write passes silently.
            Lib.WriteEEPROMPages(pages, 128);
            // The setting is made on the TestLib class, not on Lib, so it is not tied to this
            // instance.
            TestLib.GlobalPreferences.VerifyNVMWrites = true;
            IOException error = Assert.Throws<IOException>(() => Lib.WriteEEPROMPages(pages, 128));
            Assert.Contains("0x80", error.Message);
            // Writing in 64-byte pages matches the device's page size, so the write verifies.
            Lib.WriteEEPROMPages(pages, 64);
        }

        [Fact]
        public void RestoreEEPROMBringsBackADump()
        {
            new Random(5).NextBytes(Device.EEPROM);
            byte[] before = (byte[])Device.EEPROM.Clone();
            string file = Path.Combine(Folder, "eeprom.bin");
            // The dump must be the raw EEPROM bytes, with nothing added.
            Lib.DumpEEPROM(file);
            Assert.Equal(before, File.ReadAllBytes(file));
            Device.SetEEPROMSize(before.Length);
            Lib.RestoreEEPROM(file);
            Assert.Equal(before, Device.EEPROM);
        }

        [Fact]
        public void FlashPagesAndBootStubStatusGoToTheEEPROM()
        {
            // One byte, 9, goes to 0x100, and the rest of its 128-byte page is written as 0xFF.
            Lib.WriteFlashPages(Write("flash.hex", ":0101000009F5\n:00000001FF\n"));
            Assert.Equal(9, Device.EEPROM[0x100]);
            Assert.Equal(0xFF, Device.EEPROM[0x101]);
            Assert.Equal(128, Device.LastEEPROMWrite[1]);

            // The status byte sits at the base plus the index, 0x400 + 2 = 0x402. True writes 1
            // and false writes 0.
            Lib.SetBootStubApplicationStatus(0x400, 2, true);
            Assert.Equal(1, Device.EEPROM[0x402]);
            Lib.SetBootStubApplicationStatus(0x400, 2, false);
            Assert.Equal(0, Device.EEPROM[0x402]);
        }

        [Fact]
        public void LoadGFWFileReadsHeaderAndPages()
        {
            // The IC code 0x2D is not the one DownloadFirmware accepts below, so loading alone
            // does not check compatibility.
            string file = Write("image.gfw", string.Format(Image, "0x2D"));
            FirmwareImage image = Lib.LoadGFWFile(file);
            Assert.Equal(new[] { 3, 0x10, 0x2D, 0x20000, 64, 2 },
                new[] { image.Version, image.Platform, image.ICCode, image.EESize, image.EEPageSize, image.BootloaderVersion });
            EEPROMPage page = Assert.Single(image.EEPROMPages);
            // With 64-byte pages, the record at 0x10 falls in page 0 at offsets 16..19.
            Assert.Equal(0u, page.Address);
            Assert.Equal(64, page.Data.Length);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, page.Data[16..20]);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, Assert.Single(image.OTPPages).DataArray);

            // A page size passed in replaces the header's value, so the record now starts its own
            // 16-byte page at 0x10.
            image = Lib.LoadGFWFile(file, 16);
            Assert.Equal(16, image.EEPageSize);
            Assert.Equal(0x10u, Assert.Single(image.EEPROMPages).Address);
        }

        [Fact]
        public void DownloadFirmwareWritesTheImagesPages()
        {
            string file = Write("image.gfw", string.Format(Image, "0xB4"));
            Lib.DownloadFirmware(file);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, Device.EEPROM[0x10..0x14]);
            // A download writes with the flag set to 1 and uses the image's 64-byte page size.
            Assert.Equal(new[] { 0, 64, 0, 1, 0 }, Device.LastEEPROMWrite);
            Assert.Equal(0x0807060504030201ul, Device.OTP[0]);

            // The offset moves the whole image, so its page 0 is written at 0x1000.
            Lib.DownloadFirmware(file, 0x1000, EEPROMModel.GENERIC_SPI_256);
            Assert.Equal(new[] { 0x1000, 64, (int)EEPROMModel.GENERIC_SPI_256, 1, 0 }, Device.LastEEPROMWrite);
            Lib.DownloadFirmware(file, 0x2000, EEPROMModel.GENERIC_SPI_64, SPIClockSpeed.DCLK_DIV_2);
            Assert.Equal(new[] { 0x2000, 64, (int)EEPROMModel.GENERIC_SPI_64, 1, (int)SPIClockSpeed.DCLK_DIV_2 }, Device.LastEEPROMWrite);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, Device.EEPROM[0x2010..0x2014]);

            // Only the IC code differs from the image that downloaded, and the download is
            // refused.
            string other = Write("other.gfw", string.Format(Image, "0x33"));
            Assert.Throws<IncompatibilityException>(() => Lib.DownloadFirmware(other));
        }

        [Fact]
        public void LoadFirmwareUpdaterFindsThePlugIn()
        {
            // The loader must create SampleUpdater from this test assembly and set its TestLib to
            // Lib.
            IFirmwareUpdater updater = Lib.LoadFirmwareUpdater(typeof(SampleUpdater).Assembly.Location);
            Assert.IsType<SampleUpdater>(updater);
            Assert.Same(Lib, updater.TestLib);

            // The EmulatedDevice assembly has no updater type, which is a format error, while a
            // missing file is an IO error.
            Assert.Throws<FileFormatError>(() => Lib.LoadFirmwareUpdater(typeof(EmulatedDevice).Assembly.Location));
            Assert.Throws<FileIOError>(() => Lib.LoadFirmwareUpdater(Path.Combine(Folder, "missing.dll")));
        }
    }
}
