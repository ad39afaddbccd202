/*
 * Checks how the shipped sample configuration and small inline XML fragments become platforms,
 * applications, locations and commands. Each test starts from a fresh library holding the parsed
 * files, with nothing loaded. Loading a platform creates its location sets, locations and
 * commands. Loading an application adds its own on top and needs its platform to be current first.
 * A failed load must leave no partial items and no current platform or application. The later
 * tests convert values through data types, pack command fields into bytes and track which
 * locations are selected.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace ZalteVan.COMMIFNet.TestLibrary.Tests
{
    public class ConfigurationTests : LibraryTest
    {
        [Fact]
        public void NewTestLibHoldsTheShippedConfig()
        {
            Assert.Equal(new[] { "Ascii", "OCLGain", "QuantizedDouble" }, TestLib.DataTypes.Select(t => t.Name));
            DSPPlatform platform = Assert.Single(Lib.DSPPlatforms);
            Assert.Equal("SampleDSP", platform.Name);
            // 0xB4 is 0x2D with its eight bits in reverse order: 00101101 against 10110100.
            Assert.Equal(0x2Du, platform.ICCode);
            Assert.Equal(0xB4u, platform.FlippedICCode);
            Application app = Assert.Single(Lib.Applications);
            Assert.Equal("SampleDSP", app.Platform);
            Assert.Equal("SAMPLE", app.FirmwareId);
            Assert.Equal(1, app.SWInterfaceVersion);
            // Parsing the config loads nothing: no platform is current and no locations exist
            // until a platform's Load runs.
            Assert.Null(Lib.CurrentDSPPlatform);
            Assert.Empty(Lib.Locations);
        }

        [Fact]
        public void MalformedConfigFileNamesFileAndLine()
        {
            Directory.CreateDirectory(Path.Combine(Folder, "config"));
            string file = Write(Path.Combine("config", "bad.xml"), "<TestLibConfig>\n<DSPPlatform Name='P'>\n</DSPPlatfrm>\n</TestLibConfig>");
            ConfigFileError error = Assert.Throws<ConfigFileError>(() => Lib.LoadConfig(Path.GetDirectoryName(file)));
            Assert.Contains("File " + file + ", line 3.", error.Message);
        }

        [Fact]
        public void PlatformLoadBuildsLocationSetsAndCommands()
        {
            DSPPlatform platform = Lib.DSPPlatforms[0];
            platform.Load();
            Assert.Same(platform, Lib.CurrentDSPPlatform);
            Assert.Equal(new[] { "CTRL", "DATA" }, Lib.LocationSets.Select(s => s.Name));

            // A location's name joins the location set Id and the register Id with a dot.
            Location gain = Lib.LocationSets["CTRL"].Locations["CTRL.GAIN"];
            Assert.Equal(Bus.X, gain.Bus);
            Assert.Equal(0x8000u, gain.Address);
            Assert.Equal(0x180u, gain.DefaultValue);
            Assert.Equal("QuantizedDouble", gain.Type.Name);

            // Fields are packed from bit 0, the reserved one takes its bits, and the register's
            // default is made of the fields' defaults.
            Location mode = Lib.Locations["CTRL.MODE"];
            Assert.Equal(new[] { "MODE", "LEVEL" }, mode.Fields.Select(f => f.Name));
            Assert.Equal(8, mode.Fields["LEVEL"].FromBit);
            Assert.Equal(15, mode.Fields["LEVEL"].ToBit);
            // 0x2001 is MODE's default 1 in bit 0 plus LEVEL's default 0x20 in bits 8 to 15. The
            // reserved bits between them are not listed among the Fields.
            Assert.Equal(0x2001u, mode.DefaultValue);
            Assert.Equal("On", mode.Fields["MODE"].SelectionValues.Single(v => v.Value == 1).Data);

            Location status = Lib.Locations["CTRL.STATUS"];
            Assert.Equal(AccessMode.ReadOnly, status.AccessMode);
            Assert.Equal(4, status.FromBit);
            Assert.Equal(11, status.ToBit);

            // The four repeated registers land on consecutive words, 0x8010 to 0x8013.
            for (uint x = 0; x <= 3; x++)
                Assert.Equal(0x8010u + x, Lib.Locations["CTRL.CH" + x + "_GAIN"].Address);

            Memory data = Lib.LocationSets["DATA"].Memory;
            Assert.Equal(Bus.Y, data.Bus);
            Assert.Equal(256, data.Length);
            Assert.Equal(new[] { "SetBaud", "Echo" }, Lib.Commands.Select(c => c.Name));
            // Bit 16 is set in 0x10200, which the device tests treat as marking a firmware
            // command.
            Assert.Equal(0x10200u, Lib.Commands["Echo"].Mask);
        }

        [Fact]
        public void SDAReadOnlyRegisterIsReadOnly()
        {
            // The location gets the name S.A, from the set Id and the register Id.
            LoadConfig("<DSPPlatform Name='T' ICCode='1'><RegisterFile TypeId='RF'><Register Id='A' Addr='0' Type='SDARO'/></RegisterFile>"
                + "<LocationSet Id='S' Bus='X' StartAddress='0'><RegisterFileRef Id='RF'/></LocationSet></DSPPlatform>");
            Lib.DSPPlatforms.Single(p => p.Name == "T").Load();
            Assert.Equal(AccessMode.ReadOnly, Lib.Locations["S.A"].AccessMode);
        }

        /// <summary>
        /// Each case adds only the shown items to a platform T. For example, 16 preamble bits fall
        /// short of the 20 required, and a 3000-bit data field passes the 2072-bit limit.
        /// </summary>
        [Theory]
        [InlineData("<RegisterFile TypeId='RF'><Register Id='A' Addr='0'/><Register Id='A' Addr='1'/></RegisterFile>"
            + "<LocationSet Id='S' Bus='X' StartAddress='0'><RegisterFileRef Id='RF'/></LocationSet>",
            "Duplicate location 'S.A'")]
        [InlineData("<LocationSet Id='S' Bus='X' StartAddress='0'><RegisterFileRef Id='NONE'/></LocationSet>",
            "Undefined register file referenced in location set 'S'")]
        [InlineData("<RegisterFile TypeId='RF'/><LocationSet Id='S' Bus='Z' StartAddress='0'><RegisterFileRef Id='RF'/></LocationSet>",
            "Invalid bus 'Z'")]
        [InlineData("<RegisterFile TypeId='RF'>"
            + "<RepeatedRegister Id='Ax' BaseAddr='0' xAddrOffsetMultiplier='1' RepeatFrom='0' RepeatTo='1'/>"
            + "<RepeatedRegister Id='Bx' BaseAddr='bad' xAddrOffsetMultiplier='1' RepeatFrom='0' RepeatTo='1'/></RegisterFile>"
            + "<LocationSet Id='S' Bus='X' StartAddress='0'><RegisterFileRef Id='RF'/></LocationSet>",
            "Invalid BaseAddr 'bad' specified in repeated register 'Bx', register file 'RF'")]
        [InlineData("<Command Id='C'><PreambleField Id='P' Size='16' Type='Skip'/></Command>",
            "Expected 20 bits defined in preamble fields for command 'C'")]
        [InlineData("<Command Id='C'><PreambleField Id='P' Size='20' Type='Skip'/><DataField Id='D' Size='3000'/></Command>",
            "Too many bits (> 2072) defined in data fields for command 'C'")]
        [InlineData("<Command Id='C' Mask='0xZZ'><PreambleField Id='P' Size='20' Type='Skip'/></Command>",
            "Invalid Mask '0xZZ'")]
        [InlineData("<Command Id='C' WriteMask='many'><PreambleField Id='P' Size='20' Type='Skip'/></Command>",
            "Invalid WriteMask 'many'")]
        public void PlatformLoadRefusesBadInput(string platform, string message)
        {
            // The sample platform is loaded first, so the failed load of T is seen to unload it as
            // well.
            LoadConfig("<DSPPlatform Name='T' ICCode='1'>" + platform + "</DSPPlatform>");
            Lib.DSPPlatforms[0].Load();
            ConfigFileError error = Assert.Throws<ConfigFileError>(() => Lib.DSPPlatforms.Single(p => p.Name == "T").Load());
            Assert.Contains(message, error.Message);
            // The sample platform's items are gone, so it is no longer current.
            Assert.Null(Lib.CurrentDSPPlatform);
        }

        [Fact]
        public void ApplicationLoadAddsLabelsAndCommands()
        {
            Application app = Lib.Applications[0];
            // An application loads only on top of its platform, so this call throws before any
            // platform is loaded.
            Assert.Throws<InvalidOperationException>(() => app.Load());
            Lib.DSPPlatforms[0].Load();
            app.Load();
            Assert.Same(app, Lib.CurrentApplication);

            Location outGain = Lib.LocationSets["APP"].Locations["APP.OUTGAIN"];
            Assert.Equal(Bus.X, outGain.Bus);
            Assert.Equal(0x9001u, outGain.Address);
            Location state = Lib.Locations["APP.STATE"];
            Assert.Equal(AccessMode.ReadOnly, state.AccessMode);
            Assert.Equal(new[] { "READY", "ERRORS" }, state.Fields.Select(f => f.Name));
            Assert.Equal(4, state.Fields["ERRORS"].FromBit);
            // A default of 1 leaves ERRORS, which starts at bit 4, at zero.
            Assert.Equal(1u, state.DefaultValue);
            Assert.Equal(AccessMode.WriteOnly, Lib.Locations["APP.TRIGGER"].AccessMode);
            Assert.True(Lib.Commands.Contains("GetLevel"));

            // Loading it again replaces its own items instead of clashing with them.
            int locations = Lib.Locations.Count;
            // Selecting a location and then reloading shows that the reload builds new locations:
            // the count is unchanged and the selection is gone.
            Lib.Locations["APP.NAME0"].Selected = true;
            app.Load();
            Assert.Equal(locations, Lib.Locations.Count);
            Assert.Empty(Lib.SelectedLocations);
        }

        [Fact]
        public void FailedApplicationLoadLeavesNoItems()
        {
            // Set B is valid, but set CTRL shares its Id with a set of the sample platform. The
            // load is expected to fail and take B and its label away with it.
            LoadConfig("<Application Name='Bad' Platform='SampleDSP'>"
                + "<LocationSet Id='B'><Labels><Label Id='L' Address='X[0x9100]' Type='RW'/></Labels></LocationSet>"
                + "<LocationSet Id='CTRL'><Labels/></LocationSet></Application>");
            Lib.DSPPlatforms[0].Load();
            Application app = Lib.Applications.Single(a => a.Name == "SampleApp");
            app.Load();
            Assert.Throws<ConfigFileError>(() => Lib.Applications.Single(a => a.Name == "Bad").Load());
            // The failure also unloads the sample application, which was current before it.
            Assert.Null(Lib.CurrentApplication);
            Assert.False(Lib.Locations.Contains("B.L"));
            Assert.False(Lib.LocationSets.Contains("B"));

            // The sample application loads again after the failure.
            app.Load();
            Assert.Same(app, Lib.CurrentApplication);
        }

        [Fact]
        public void ApplicationLoadOnAnotherPlatformIsRefused()
        {
            // Other becomes the current platform, so the sample application, which names
            // SampleDSP, is refused as incompatible.
            LoadConfig("<DSPPlatform Name='Other' ICCode='0x11'/>");
            Lib.DSPPlatforms.Single(p => p.Name == "Other").Load();
            Assert.Throws<IncompatibilityException>(() => Lib.Applications.Single().Load());
        }

        [Fact]
        public void ValuesConvertThroughTheirDataTypes()
        {
            Lib.DSPPlatforms[0].Load();
            Lib.Applications[0].Load();

            Location gain = Lib.Locations["CTRL.GAIN"];
            // These readings fit a 20-bit two's-complement word at 256 per unit. 0x180 = 384 = 1.5
            // × 256, and -1 becomes 0x100000 − 0x100 = 0xFFF00.
            Assert.Equal("1.5", gain.ConvertedValue);
            gain.ConvertedValue = "-1";
            Assert.Equal(0xFFF00u, gain.Value);
            Assert.Equal("-1", gain.ConvertedValue);

            Location outGain = Lib.Locations["APP.OUTGAIN"];
            Assert.Equal("6.0206", outGain.ConvertedValue);
            outGain.ConvertedValue = "-6";
            Assert.Equal(0x1F000u, outGain.Value);

            Location name = Lib.Locations["APP.NAME0"];
            Assert.Equal("A", name.ConvertedValue);
            name.ConvertedValue = "Z";
            // Ascii stores the character code, 0x5A for Z.
            Assert.Equal(0x5Au, name.Value);

            // A field reads and writes its bits of the location's value.
            Location mode = Lib.Locations["CTRL.MODE"];
            mode.Fields["LEVEL"].ConvertedValue = "127";
            // 127 is 0x7F, which goes into bits 8 to 15 in place of LEVEL's 0x20. MODE's 1 in bit
            // 0 stays, giving 0x7F00 + 1 = 0x7F01.
            Assert.Equal(0x7F01u, mode.Value);
            Assert.Equal(1u, mode.Fields["MODE"].Value);
        }

        [Fact]
        public void CommandFieldsHoldPreambleAndData()
        {
            Lib.DSPPlatforms[0].Load();
            Command setBaud = Lib.Commands["SetBaud"];
            // Twelve data bits take two bytes. BAUD fills the first byte with default 3, and
            // PARITY sits in the low bits of the second byte, so a PARITY of 0xA shows as 0x0A.
            Assert.Equal(12, setBaud.LengthInBits);
            Assert.Equal(new byte[] { 3, 0 }, setBaud.Data);
            setBaud.PreambleFields["INDEX"].Value = 0x1A5;
            // Only the low eight bits of 0x1A5 reach the preamble.
            Assert.Equal(0xA5u, setBaud.Preamble);
            setBaud.DataFields["PARITY"].Value = 0xA;
            Assert.Equal(new byte[] { 3, 0x0A }, setBaud.Data);
            setBaud.Data = new byte[] { 0x12, 0x03 };
            // Setting Data works the other way, splitting the bytes back into field values.
            Assert.Equal(0x12u, setBaud.DataFields["BAUD"].Value);
            Assert.Equal(3u, setBaud.DataFields["PARITY"].Value);

            // A command built in code from a byte count has variable length: 6 × 8 = 48 bits, and
            // no named fields.
            Command made = new Command("Raw", CommandMode.ReadWrite, 6);
            Assert.True(made.VariableLength);
            Assert.Equal(48, made.LengthInBits);
            Assert.Equal(6, made.Data.Length);
            Assert.Empty(made.DataFields);
        }

        [Fact]
        public void SelectedLocationsFollowSelection()
        {
            Lib.DSPPlatforms[0].Load();
            Lib.Locations["CTRL.MODE"].Selected = true;
            Lib.Locations["CTRL.GAIN"].Selected = true;
            // The list is expected in the order the locations were selected, MODE then GAIN. A
            // location leaves the list as soon as it is deselected.
            Assert.Equal(new[] { "CTRL.MODE", "CTRL.GAIN" }, Lib.SelectedLocations.Select(l => l.Name));
            Lib.Locations["CTRL.MODE"].Selected = false;
            Assert.Equal(new[] { "CTRL.GAIN" }, Lib.SelectedLocations.Select(l => l.Name));
            // ClearSelections also clears each location's own Selected flag, not only the list.
            Lib.ClearSelections();
            Assert.Empty(Lib.SelectedLocations);
            Assert.False(Lib.Locations["CTRL.GAIN"].Selected);
        }
    }
}
