using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ZalteVan.COMMIFNet.TestLibrary.XML;

namespace ZalteVan.COMMIFNet.TestLibrary
{
    /// <summary>
    /// An application defined by an XML configuration
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("59E7D3CB-9795-41bb-A9B5-9BBFFE463F3B")]
    [ComVisible(true)]
    public class Application : IApplication
    {
        
        #region Public properties

        /// <summary>
        /// Friendly name of this application
        /// </summary>
        public string Name { get; internal set; }

        /// <summary>
        /// Friendly description of this application
        /// </summary>
        public string Description { get; internal set; }

        /// <summary>
        /// The name of the lowest-level DSP platform that this application requires for it to be loaded
        /// </summary>
        public string Platform { get; internal set; }

        /// <summary>
        /// Required firmware ID, or null if this application does not require a particular firmware ID
        /// </summary>
        public string FirmwareId { get; internal set; }

        /// <summary>
        /// Required software test interface version, or -1 if this application does not require a particular interface version
        /// </summary>
        public int SWInterfaceVersion { get; internal set; }

        /// <summary>
        /// Returns this application's name, platform, firmware ID and interface version.
        /// </summary>
        public override string ToString()
        {
            return Name + " [" + Platform + ", fwid " + FirmwareId + ", sw int version " + SWInterfaceVersion + "]";
        }

        /// <summary>
        /// Loads the application. The DSP platform must be loaded before the application.
        /// </summary>
        public void Load()
        {
            // Both checks run before anything is touched, so a refused load leaves the previous
            // application's items in place.
            if (this.TestLib.CurrentDSPPlatform == null)
                throw new InvalidOperationException("The DSP platform must be loaded before the application.");
            if (this.Platform != this.TestLib.CurrentDSPPlatform.Name)
                throw new IncompatibilityException("The application cannot be loaded because it is not compatible with the loaded DSP Platform.");

            // The previous application's commands, location sets and locations are removed by name
            // before the new ones are added. Without this, a reload of the same application would
            // fail on its own names as duplicates.
            if (this.TestLib.CurrentApplication != null)
            {
                foreach (string str in this.TestLib.CurrentApplication.Commands)
                    this.TestLib.Commands.Remove(str);

                foreach (string str in this.TestLib.CurrentApplication.LocationSets)
                    this.TestLib.LocationSets.Remove(str);

                foreach (string str in this.TestLib.CurrentApplication.Locations)
                {
                    // A location is deselected before removal so that the library's
                    // selected-location bookkeeping, fed by the SelectedChanged handler, drops it
                    // while it is still attached.
                    this.TestLib.Locations[str].Selected = false;
                    this.TestLib.Locations.Remove(str);
                }

                // Those items are gone, so no application stays current until this one has loaded.
                this.TestLib.CurrentApplication = null;
            }

            List<string> locationSetList = new List<string>();
            List<string> locationList = new List<string>();
            List<string> commandList = new List<string>();

            // A failure part way through removes the items added so far, so that a later Load
            // finds none of them.
            try
            {
                foreach (ZalteVan.COMMIFNet.TestLibrary.XML.LocationSet xmlLocSet in XMLConfig.LocationSets)
                {
                    LocationSet locSet = new LocationSet(xmlLocSet.Id);
                    string scope = "location set '" + xmlLocSet.Id + "', application '" + this.Name + "'.";

                    if (xmlLocSet.Labels == null)
                        throw new ConfigFileError("Expected to find a Labels element in " + scope);
                    // Only Platform location sets may reference a register file; an application set
                    // that does so is rejected.
                    if (xmlLocSet.RegisterFileRef != null)
                        throw new ConfigFileError("RegisterFileRef found in " + scope + "  RegisterFileRef elements should only be defined inside Platform location sets, not Application location sets.");

                    Location[] locsInSet = this.LoadLabels(xmlLocSet.Id, scope, xmlLocSet.Labels);
                    foreach (Location newLoc in locsInSet)
                    {
                        // Duplicate names are checked only within this set here; a clash with a
                        // location already in the library is left to TestLib.Locations.Add.
                        if (locSet.Locations.Contains(newLoc.Name))
                            throw new ConfigFileError("Duplicate location '" + newLoc.Name + "' in " + scope);
                        locSet.Locations.Add(newLoc);
                        this.TestLib.Locations.Add(newLoc);
                        // Each location reports selection changes to the library, so the library can
                        // track which locations are selected.
                        newLoc.SelectedChanged += new SelectedChangedEventHandler(TestLib.LocationSelectedChanged);
                        locationList.Add(newLoc.Name);
                    }

                    // The set's duplicate check comes after its locations were already added to the
                    // library; the catch below removes them again.
                    if (this.TestLib.LocationSets.Contains(locSet.Name))
                        throw new ConfigFileError("Duplicate " + scope);
                    this.TestLib.LocationSets.Add(locSet);
                    locationSetList.Add(locSet.Name);
                }

                // These name arrays are what the next Load uses to remove this application's items.
                LocationSets = locationSetList.ToArray();
                Locations = locationList.ToArray();


                string appScope = "application '" + Name + "'.";

                foreach (ZalteVan.COMMIFNet.TestLibrary.XML.Command xmlCmd in XMLConfig.Commands)
                {
                    // Commands are loaded after the locations, so a command can see this application's
                    // locations in the library.
                    Command cmd = Command.LoadCommand(this.TestLib, appScope, xmlCmd);
                    if (this.TestLib.Commands.Contains(cmd.Name))
                        throw new ConfigFileError("Duplicate command '" + cmd.Name + "', " + appScope);
                    this.TestLib.Commands.Add(cmd);
                    commandList.Add(cmd.Name);
                }
                Commands = commandList.ToArray();
            }
            catch
            {
                foreach (string str in commandList)
                    this.TestLib.Commands.Remove(str);
                foreach (string str in locationSetList)
                    this.TestLib.LocationSets.Remove(str);
                foreach (string str in locationList)
                    this.TestLib.Locations.Remove(str);
                throw;
            }


            // Set last, so CurrentApplication names this application only when every item loaded
            // without error.
            this.TestLib.CurrentApplication = this;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Load the XML labels from the configuration file into the Location and Field objects
        /// </summary>
        /// <param name="locsetName">Name of the location set being loaded</param>
        /// <param name="baseScope">Scope of the label (for example, App x, location set y, loading label z.)</param>
        /// <param name="xmlLabels">Array of XML Label objects</param>
        /// <returns>An array of Location objects loaded from the Labels.</returns>
        internal Location[] LoadLabels(string locsetName, string baseScope, XML.Label[] xmlLabels)
        {
            List<Location> locList = new List<Location>();

            foreach (XML.Label xmlLabel in xmlLabels)
            {
                Location loc = new Location();

                // Location names are qualified by their set, as "set.label", so equal label ids in
                // different sets do not clash.
                loc.Name = locsetName + "." + xmlLabel.Id;
                loc.Description = xmlLabel.Description;

                string scope = "label '" + loc.Name + "', " + baseScope;

                if (xmlLabel.Address == null || xmlLabel.Address.Length == 0)
                    throw new ConfigFileError("Missing address for " + scope);
                try
                {
                    // The first character picks the bus and the rest is the hexadecimal address,
                    // for example "X[0x8000]" with Offset 4 gives bus X and address 0x8004.
                    switch (xmlLabel.Address[0])
                    {
                        case 'X':
                            loc.Bus = Bus.X;
                            break;
                        case 'Y':
                            loc.Bus = Bus.Y;
                            break;
                        default:
                            throw new ConfigFileError("Invalid bus for " + scope);
                    }

                    string addressStr = xmlLabel.Address.Substring(1);
                    // The brackets are trimmed but not required, so "X0x8000" is accepted as well.
                    string addressTemp = addressStr.Trim(new char[] { '[', ']' }).ToLowerInvariant();
                    if (!addressTemp.StartsWith("0x"))
                        throw new ConfigFileError();

                    // The offset is added after parsing; the sum is cast to uint without a range
                    // check.
                    loc.Address = (uint)(Convert.ToUInt32(addressTemp, 16) + xmlLabel.Offset);
                }
                catch
                {
                    // Every failure in the address block, including the invalid-bus error above,
                    // is reported with this one message.
                    throw new ConfigFileError("Invalid address format (should be X[0x8000]) for " + scope);
                }

                // Every location covers bits 0 to 19, a 20-bit word.
                loc.FromBit = 0;
                loc.ToBit = 19;
                loc.Selected = false;
                switch (xmlLabel.Type)
                {
                    case LabelMode.ROM:
                        loc.AccessMode = AccessMode.ReadOnly;
                        break;
                    case LabelMode.RW:
                        loc.AccessMode = AccessMode.ReadWrite;
                        break;
                    case LabelMode.WO:
                        loc.AccessMode = AccessMode.WriteOnly;
                        break;
                    default:
                        throw new ConfigFileError("Invalid type for " + scope);
                }

                if (xmlLabel.DataType != null)
                {
                    if (TestLib.DataTypes.Contains(xmlLabel.DataType.Id))
                    {
                        loc.Type = TestLib.DataTypes[xmlLabel.DataType.Id];
                        try
                        {
                            loc.TypeConfiguration = loc.Type.GetConfigurationObject(xmlLabel.DataType.TypeParameters);
                        }
                        catch (ConfigFileError err)
                        {
                            throw new ConfigFileError(err.Message + " in " + scope);
                        }
                    }
                    else
                    {
                        throw new ConfigFileError("Unrecognized Type id='" + xmlLabel.DataType.Id + "' specified in " + scope);
                    }
                }
                else
                {
                    loc.Type = null;
                    loc.TypeConfiguration = null;
                }

                if (xmlLabel.Fields != null)
                {
                    loc.Fields = new FieldCollection();
                    Field[] fields = LoadLabelFields(scope, loc, xmlLabel.Fields);
                    foreach (Field newField in fields)
                    {
                        if (loc.Fields.Contains(newField.Name))
                            throw new ConfigFileError("Duplicate field name '" + newField.Name + "' " + scope);
                        loc.Fields.Add(newField);
                    }

                    // With fields and no explicit default, the default is taken from the value
                    // composed of the fields' defaults.
                    if (xmlLabel.DefaultValue == null || xmlLabel.DefaultValue.Length == 0)
                        loc.DefaultValue = loc.Value;
                }
                else
                {
                    loc.Fields = null;
                }

                if (xmlLabel.DefaultValue != null && xmlLabel.DefaultValue.Length > 0)
                {
                    try
                    {
                        // A default starting with "0x" is read as hexadecimal, anything else as
                        // decimal; for example "0x10" and "16" give the same value.
                        if (xmlLabel.DefaultValue.ToLowerInvariant().StartsWith("0x"))
                            loc.DefaultValue = Convert.ToUInt32(xmlLabel.DefaultValue, 16);
                        else
                            loc.DefaultValue = Convert.ToUInt32(xmlLabel.DefaultValue);
                        loc.Value = loc.DefaultValue;
                    }
                    catch
                    {
                        throw new ConfigFileError("Invalid ResetValue '" + xmlLabel.DefaultValue + "' specified in " + scope);
                    }
                }

                if (xmlLabel.Values != null)
                    loc.SelectionValues = DSPPlatform.LoadValues(scope, xmlLabel.Values);
                else
                    loc.SelectionValues = null;

                // Selection is cleared again after the value setters have run.
                loc.Selected = false;
                locList.Add(loc);
            }

            return locList.ToArray();
        }

        /// <summary>
        /// Load the XML label fields from the configuration file into Field objects
        /// </summary>
        /// <param name="scope">The scope for error messages</param>
        /// <param name="loc">Loc to attach fields to</param>
        /// <param name="xmlFields">Array of XML Field objects</param>
        /// <returns>An array of label fields</returns>
        internal Field[] LoadLabelFields(string scope, Location loc, XML.LabelField[] xmlFields)
        {
            List<Field> fieldList = new List<Field>();

            // Fields are packed from bit 0 upward in file order, each starting where the previous
            // ended; for example sizes 4, 8 and 3 give bits 0-3, 4-11 and 12-14.
            int bitPos = 0;
            foreach (XML.LabelField xmlField in xmlFields)
            {
                LocationField field = new LocationField(loc);
                int fromBit = bitPos;
                int toBit = fromBit + xmlField.Size - 1;
                bitPos += xmlField.Size;

                // Fields whose id contains "reserved", in any case, still use up their bits but
                // are not added to the location.
                if (!xmlField.Id.ToLowerInvariant().Contains("reserved"))
                {
                    DSPPlatform.LoadField(scope, field, xmlField.Id, xmlField.Description, AccessMode.ReadWrite,
                        xmlField.DataType, xmlField.DefaultValue, fromBit, toBit, xmlField.Values);

                    // Each field starts at its default value.
                    field.Value = field.DefaultValue;
                    fieldList.Add((Field)field);
                }
            }

            return fieldList.ToArray();
        }

        #endregion

        #region Internal properties

        /// <summary>
        /// The XML configuration object for this Application
        /// </summary>
        internal XML.Application XMLConfig { get; set; }

        /// <summary>
        /// Names of commands that are in this application
        /// </summary>
        internal string[] Commands { get; set; }

        /// <summary>
        /// Names of location sets that are in this application
        /// </summary>
        internal string[] LocationSets { get; set; }

        /// <summary>
        /// Names of locations that are in this application
        /// </summary>
        internal string[] Locations { get; set; }

        internal TestLib TestLib { get; set; }

        #endregion

        #region Constructors

        internal Application(TestLib lib, string name, string description, string dspPlatform,
            string firmwareId, int swInterfaceVersion, XML.Application xmlConfig)
        {
            TestLib = lib;

            this.Name = name;
            this.Description = description;
            this.Platform = dspPlatform;
            this.FirmwareId = firmwareId;
            this.SWInterfaceVersion = swInterfaceVersion;

            this.XMLConfig = xmlConfig;
        }

        #endregion
    }
}
