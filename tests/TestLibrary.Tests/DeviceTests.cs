/*
 * Drives the library against the emulated device. InitDevice must run first: it hands the protocol
 * and the global preferences to a new adapter, then reads the IC code, firmware id and interface
 * version to choose the platform and application to load. Connect sets this up for the later
 * tests. They write and read commands, locations, raw bus words and memory blocks, and check the
 * device's memories afterwards. Also checked: the parsing of .lod program files, with
 * line-numbered errors, and the output of the example program.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;
using ZalteVan.COMMIFNet;

namespace ZalteVan.COMMIFNet.TestLibrary.Tests
{
    public class DeviceTests : LibraryTest
    {
        [Fact]
        public void InitDeviceHandsSettingsOnAndLoadsPlatformAndApplication()
        {
            Lib.Protocol = CommProtocol.I2C;
            Lib.Ear = EarType.Right;
            TestLib.GlobalPreferences.EnableCRC = true;
            TestLib.GlobalPreferences.GotoFastestSDABaud = true;
            TestLib.GlobalPreferences.I2CAddress = 0x33;
            TestLib.GlobalPreferences.EnableI2CChecking = true;
            // 0xB4 is the configuration's 0x2D with its bits reversed, and it is still recognized
            // as SampleDSP.
            Device.ICCode = 0xB4;
            Device.FirmwareId = "SAMPLE";
            Device.SWInterfaceVersion = 1;
            Lib.InitDevice();

            CommAdapter adapter = Lib.CommAdapter;
            Assert.Equal(CommProtocol.I2C, adapter.Protocol);
            Assert.Equal(EarType.Right, adapter.Ear);
            Assert.True(adapter.EnableCRC && adapter.GotoFastestBaud && adapter.EnableI2CChecking);
            Assert.Equal(0x33, adapter.I2CAddress);
            Assert.Equal("SampleDSP", Lib.CurrentDSPPlatform.Name);
            Assert.Equal("SampleApp", Lib.CurrentApplication.Name);
        }

        [Fact]
        public void InitDeviceRefusesWhatNoConfigFits()
        {
            // Each step removes one mismatch to reach the next check: first an unknown IC code,
            // then an unknown firmware id, then interface version 2 instead of 1.
            Device.ICCode = 0x99;
            Assert.Throws<UnrecognizedDSPPlatformException>(() => Lib.InitDevice());
            Device.ICCode = 0x2D;
            Device.FirmwareId = "OTHER";
            Assert.Throws<UnrecognizedApplicationException>(() => Lib.InitDevice());
            Device.FirmwareId = "SAMPLE";
            Device.SWInterfaceVersion = 2;
            Assert.Throws<UnrecognizedApplicationVersionException>(() => Lib.InitDevice());

            // With UseKernelIfUnknown set, the version mismatch no longer throws. The platform
            // loads, but no application does.
            TestLib.GlobalPreferences.UseKernelIfUnknown = true;
            Lib.InitDevice();
            Assert.Equal("SampleDSP", Lib.CurrentDSPPlatform.Name);
            Assert.Null(Lib.CurrentApplication);
        }

        [Fact]
        public void DeviceCallsNeedInitDevice()
        {
            InvalidOperationException error = Assert.Throws<InvalidOperationException>(() => Lib.ReadControlBus(0, 0, 1));
            Assert.Contains("calling InitDevice", error.Message);
        }

        [Fact]
        public void SwitchToI2CMovesDeviceAndAdapter()
        {
            Connect();
            Lib.SwitchToI2C();
            // Both the device and the library's protocol setting move to I2C, and the device ends
            // up at address 0x2A.
            Assert.Equal(0x2A, Device.I2CAddress);
            Assert.Equal(CommProtocol.I2C, Lib.Protocol);
            Assert.Equal(CommProtocol.I2C, Lib.CommAdapter.Protocol);
        }

        [Fact]
        public void CommandsWriteAndReadThroughTheDevice()
        {
            Connect();
            // Bit 16 of the preamble clear: a hardware command.
            Command setBaud = Lib.Commands["SetBaud"];
            // The device files a hardware command under its preamble, so INDEX 5 is stored under
            // key 0x105, whose bit 16 is clear.
            setBaud.PreambleFields["INDEX"].Value = 5;
            setBaud.DataFields["BAUD"].Value = 0x42;
            setBaud.Write();
            Assert.Equal(new byte[] { 0x42, 0 }, Device.HardwareCommands[0x105]);
            setBaud.DataFields["BAUD"].Value = 0;
            setBaud.Read();
            // Clearing BAUD first shows that Read really brings the stored bytes back.
            Assert.Equal(0x42u, setBaud.DataFields["BAUD"].Value);

            // Bit 16 set: a firmware command.
            Command echo = Lib.Commands["Echo"];
            echo.Data20 = new uint[] { 0x12345 };
            echo.Write();
            Assert.True(Device.FirmwareCommands.ContainsKey(0x10200));
            // Reset returns the data fields to their defaults, here VALUE 0, so the Read that
            // follows must fetch 0x12345 from the device.
            echo.Reset();
            Assert.Equal(0u, echo.DataFields["VALUE"].Value);
            echo.Read();
            Assert.Equal(0x12345u, echo.Data20[0]);

            Assert.Throws<InvalidOperationException>(() => new Command("R", CommandMode.ReadOnly, 2).Write());
            Assert.Throws<InvalidOperationException>(() => new Command("O", CommandMode.Other, 2).Write());
        }

        [Fact]
        public void SDAAffectingCommandRetimesSDAOnSPIOnly()
        {
            Connect();
            Lib.Commands["SetBaud"].Write();
            // Only SetBaud retimes SDA, and only over SPI: the count stays at 1 after Echo and
            // after SetBaud over I2C.
            Assert.Equal(1, Lib.CommAdapter.TimingSDACount);
            Lib.Commands["Echo"].Write();
            Assert.Equal(1, Lib.CommAdapter.TimingSDACount);
            Lib.SwitchToI2C();
            Lib.Commands["SetBaud"].Write();
            Assert.Equal(1, Lib.CommAdapter.TimingSDACount);
        }

        [Fact]
        public void CopyIsAFreshCommandOfTheSameDefinition()
        {
            Connect();
            Command setBaud = Lib.Commands["SetBaud"];
            setBaud.DataFields["BAUD"].Value = 9;
            // Copy starts from the definition's defaults, so BAUD is 3 rather than the 9 just set,
            // and the two commands no longer share field values.
            Command copy = setBaud.Copy();
            Assert.Equal("SetBaud", copy.Name);
            Assert.Equal(3u, copy.DataFields["BAUD"].Value);
            copy.DataFields["BAUD"].Value = 7;
            Assert.Equal(9u, setBaud.DataFields["BAUD"].Value);
        }

        [Fact]
        public void ReadLocationsTakesEachLocationsBits()
        {
            Connect();
            // 0x00280 is 640, which reads as 2.5 at 256 per unit. STATUS takes bits 4 to 11 of
            // 0xABCDE: 0xABCD & 0xFF = 0xCD.
            Device.XMemory[0x8000] = 0x00280;
            Device.XMemory[0x8002] = 0xABCDE;
            Location trigger = Lib.Locations["APP.TRIGGER"];
            trigger.Value = 7;
            foreach (string name in new[] { "CTRL.GAIN", "CTRL.STATUS", "APP.TRIGGER" })
                Lib.Locations[name].Selected = true;
            // APP.TRIGGER is write-only, so the read leaves its 7 in place. The true argument ends
            // up as the device's LastComa.
            Lib.ReadLocations(true);

            Assert.Equal("2.5", Lib.Locations["CTRL.GAIN"].ConvertedValue);
            Assert.Equal(0xCDu, Lib.Locations["CTRL.STATUS"].Value);
            Assert.Equal(7u, trigger.Value);
            Assert.True(Device.LastComa);
        }

        [Fact]
        public void WriteLocationsKeepsTheWordsOtherBits()
        {
            Connect();
            Device.XMemory[0x8010] = 0xF0000;
            Device.XMemory[0x8002] = 0x12345;
            Lib.Locations["CTRL.CH0_GAIN"].Value = 0x1234;
            Lib.Locations["CTRL.CH1_GAIN"].Value = 0x5678;
            Lib.Locations["CTRL.STATUS"].Value = 0xFF;
            Lib.Locations["APP.TRIGGER"].Value = 1;
            foreach (string name in new[] { "CTRL.CH0_GAIN", "CTRL.CH1_GAIN", "CTRL.STATUS", "APP.TRIGGER" })
                Lib.Locations[name].Selected = true;
            Lib.WriteLocations(true);

            // CH0_GAIN replaces only its own bits of 0xF0000, giving 0xF1234. STATUS is read-only,
            // so the 0x12345 at 0x8002 is not overwritten, and the write-only trigger lands at
            // 0x9003.
            Assert.Equal(0xF1234, Device.XMemory[0x8010]);
            Assert.Equal(0x05678, Device.XMemory[0x8011]);
            Assert.Equal(0x12345, Device.XMemory[0x8002]);
            Assert.Equal(1, Device.XMemory[0x9003]);
            Assert.True(Device.LastComa);
            Assert.Equal(0, Lib.CommAdapter.TimingSDACount);

            // With CTRL.MODE also selected, the write retimes SDA once, which the first selection
            // did not.
            Lib.Locations["CTRL.MODE"].Selected = true;
            Lib.WriteLocations(false);
            Assert.Equal(1, Lib.CommAdapter.TimingSDACount);
        }

        [Fact]
        public void ControlBusReadsAndWritesRawWords()
        {
            Connect();
            // Bus 1 is Y and bus 0 is X. Y[0x10] still holds the 1 from the first write, so the
            // write on bus 0 touched only X.
            Lib.WriteControlBus(1, 0x10, new[] { 1, 2, 3 });
            Assert.Equal(new[] { 1, 2, 3 }, Lib.ReadControlBus(1, 0x10, 3));
            int[] data = { 0x45 };
            Lib.WriteControlBus_VB(0, 0x10, ref data);
            Assert.Equal(0x45, Device.XMemory[0x10]);
            Assert.Equal(1, Device.YMemory[0x10]);
        }

        [Fact]
        public void WriteBlocksReportsProgressAndStopsWhenCancelled()
        {
            Connect();
            TestLibHelper helper = new TestLibHelper();
            List<MemoryBlock> blocks = new List<MemoryBlock>();
            for (uint i = 0; i < 3; i++)
                blocks.Add(helper.CreateMemoryBlock(1, 0x20 + i, new[] { 10 + (int)i }));
            List<string> progress = new List<string>();
            Lib.ProgressUpdated += (sender, e) =>
            {
                progress.Add(e.CurrentProgress + "/" + e.MaxProgress);
                // Cancelling at progress 2 stops the loop before the third block, so the events
                // end at 2/3 and Y[0x22] stays 0.
                e.Cancel = e.CurrentProgress == 2;
            };
            Lib.WriteBlocks(false, new MemoryBlockCollection(blocks));

            Assert.Equal(new[] { "1/3", "2/3" }, progress);
            Assert.Equal(new[] { 10, 11, 0 }, Device.YMemory[0x20..0x23]);
        }

        [Fact]
        public void LoadProgramWritesTheBlocksOfALodFile()
        {
            // Two words on one line and a blank line are both accepted, and _START adds no block.
            // Nothing after _END is read, so only the X block at 0x8000 and the Y block at 0x10
            // remain.
            string file = Write("program.lod", "_START 0000\n_DATA X 8000\n12345 ABCDE\n00001\n\n_DATA Y 0010\nFFFFF\n_END\n_DATA X 0\n1\n");
            MemoryBlockCollection blocks = Lib.LoadMemoryBlocksFromFile(file);
            Assert.Equal(2, blocks.Count);
            Assert.Equal(new uint[] { 0x12345, 0xABCDE, 1 }, blocks[0].Data);
            Assert.Equal(1u, blocks[1].Bus);
            Assert.Equal(0x10u, blocks[1].Address);

            Connect();
            Lib.LoadProgram(file, false);
            Assert.Equal(0xABCDE, Device.XMemory[0x8001]);
            Assert.Equal(0xFFFFF, Device.YMemory[0x10]);
        }

        [Theory]
        [InlineData("_DATA X 8000\n12345\n12G45\n", "Line 3:")]
        [InlineData("_DATA Z 8000\n12345\n", "Line 1:")]
        public void LodFileErrorsNameTheLine(string text, string line)
        {
            FileFormatError error = Assert.Throws<FileFormatError>(() => Lib.LoadMemoryBlocksFromFile(Write("bad.lod", text)));
            Assert.Contains(line, error.Message);
            // A missing file gives FileIOError rather than a format error.
            Assert.Throws<FileIOError>(() => Lib.LoadMemoryBlocksFromFile(Path.Combine(Folder, "missing.lod")));
        }

        [Fact]
        public void ExamplePrintsWhatItReadBack()
        {
            StringWriter output = new StringWriter();
            // Console output is captured, and the original writer is restored in finally even if
            // Main throws.
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try
            {
                Example.Program.Main();
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("CTRL.GAIN = 2.5 (0x00280)", output.ToString());
            Assert.Contains("APP.NAME0 = Z", output.ToString());
            Assert.Contains("Echo read back 0x12345", output.ToString());
        }
    }
}
