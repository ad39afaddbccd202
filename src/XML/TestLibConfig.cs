/*
 * Describes the layout of the configuration XML so that XmlSerializer can read a file straight
 * into these classes. TestLibConfig is the root. A DSPPlatform holds register files, location sets
 * and commands, and an Application holds its own location sets and commands. Addresses, masks,
 * reset values and sizes stay as text here and are parsed only when a platform or application
 * loads, so a bad value surfaces as a load error that names the item. Fields that a file leaves
 * out keep the initial values written here.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace ZalteVan.COMMIFNet.TestLibrary.XML
{
    /// <summary>
    /// Root element of every configuration file: any number of data types, platforms and
    /// applications.
    /// </summary>
    [XmlRoot("TestLibConfig")]
    public class TestLibConfig
    {
        /// <summary>
        /// XmlElement on a list puts each DataType element directly under the root, with no
        /// wrapping element. The list starts empty, so a file without any gives an empty list
        /// rather than null.
        /// </summary>
        [XmlElement("DataType")]
        public List<DataType> DataTypes = new List<DataType>();
        [XmlElement("DSPPlatform")]
        public List<DSPPlatform> DSPPlatforms = new List<DSPPlatform>();
        [XmlElement("Application")]
        public List<Application> Applications = new List<Application>();
    }

    /// <summary>
    /// A data type: at the top of a file it defines the class that converts values (Name,
    /// ClassName, AssemblyName); inside a register, field or label it names one (Id) and gives
    /// its parameters as child elements.
    /// </summary>
    public class DataType
    {
        [XmlAttribute] public string Name;
        [XmlAttribute] public string ClassName;
        [XmlAttribute] public string AssemblyName;
        [XmlAttribute] public string Id;
        /// <summary>
        /// XmlAnyElement collects every child element that matches no other member, so a
        /// converter's parameters can be any elements its class understands.
        /// </summary>
        [XmlAnyElement] public XmlElement[] TypeParameters;
    }

    public class DSPPlatform
    {
        [XmlAttribute] public string Name;
        [XmlAttribute] public string Description;
        /// <summary>
        /// ICCode is text, so a hexadecimal form such as '0x11' can be given. XmlSerializer's own
        /// integer parsing would accept only decimal digits.
        /// </summary>
        [XmlAttribute] public string ICCode;
        [XmlAttribute] public string SDAAffectingRegisters;
        [XmlAttribute] public string SDAAffectingCommands;
        [XmlElement("RegisterFile")]
        public List<RegisterFile> RegisterFiles = new List<RegisterFile>();
        [XmlElement("LocationSet")]
        public List<LocationSet> LocationSets = new List<LocationSet>();
        [XmlElement("Command")]
        public List<Command> Commands = new List<Command>();
    }

    public class RegisterFile
    {
        [XmlAttribute] public string TypeId;
        [XmlElement("Register")] public Register[] Registers;
        [XmlElement("RepeatedRegister")] public RepeatedRegister[] RepeatedRegisters;
    }

    /// <summary>
    /// The serializer matches the Type attribute against these member names exactly, and a name not
    /// listed makes the whole file fail to deserialize. An absent attribute leaves ReadWrite, the
    /// first member. The tests show SDARO loading as a read-only location.
    /// </summary>
    public enum TypeInputSelects
    {
        ReadWrite,
        ReadOnly,
        ReadWriteHidden,
        WriteOnlyHidden,
        SDARW,
        SDARO,
        SDAHW,
        SDAMixed,
        SDAHidden
    }

    /// <summary>
    /// What a register and a repeated register have in common.
    /// </summary>
    public abstract class RegisterBase
    {
        [XmlAttribute] public string Id;
        /// <summary>
        /// A register without bit attributes covers bits 0 to 19, a full 20-bit word. A range such
        /// as 4 to 11 makes the location's value only those bits of the word.
        /// </summary>
        [XmlAttribute] public int FromBit = 0;
        [XmlAttribute] public int ToBit = 19;
        [XmlAttribute] public TypeInputSelects Type;
        [XmlAttribute] public string ResetValue;
        [XmlAttribute] public string Description;
        [XmlElement("DataType")] public DataType DataType;
    }

    public class Register : RegisterBase
    {
        [XmlAttribute] public string Addr;
        [XmlElement("Field")] public Field[] Fields;
    }

    /// <summary>
    /// Registers RepeatFrom to RepeatTo, each 'x' in the Id standing for the index.
    /// </summary>
    public class RepeatedRegister : RegisterBase
    {
        /// <summary>
        /// All four are text parsed at load. A BaseAddr that is not a number fails the load with a
        /// message naming the repeated register and its register file.
        /// </summary>
        [XmlAttribute] public string BaseAddr;
        [XmlAttribute] public string xAddrOffsetMultiplier;
        [XmlAttribute] public string RepeatFrom;
        [XmlAttribute] public string RepeatTo;
        [XmlElement("Field")] public Field[] RepeatedFields;
    }

    /// <summary>
    /// A register field; the bit attributes are -1 when absent.
    /// </summary>
    public class Field
    {
        [XmlAttribute] public string Id;
        [XmlAttribute] public int Size;
        /// <summary>
        /// -1 marks an attribute left out, since 0 is a valid bit number. The tests show fields
        /// that are given only a Size being packed upward from bit 0.
        /// </summary>
        [XmlAttribute] public int FromBit = -1;
        [XmlAttribute] public int ToBit = -1;
        [XmlAttribute] public int Bit = -1;
        [XmlAttribute] public string ResetValue;
        [XmlAttribute] public string Description;
        [XmlElement("DataType")] public DataType DataType;
        [XmlElement("Value")] public Value[] Values;
    }

    public class Value
    {
        [XmlAttribute] public string Name;
        [XmlAttribute] public string Data;
        [XmlAttribute] public string Description;
    }

    public class LocationSet
    {
        [XmlAttribute] public string Id;
        [XmlAttribute] public string Bus;
        [XmlAttribute] public string StartAddress;
        [XmlElement("RegisterFileRef")] public RegisterFileRef RegisterFileRef;
        [XmlElement("Memory")] public Memory Memory;
        /// <summary>
        /// XmlArray with XmlArrayItem expects the labels inside one wrapping Labels element, unlike
        /// the register lists, whose items sit directly under their parent.
        /// </summary>
        [XmlArray("Labels"), XmlArrayItem("Label")] public Label[] Labels;
    }

    public class RegisterFileRef
    {
        [XmlAttribute] public string Id;
    }

    public class Memory
    {
        [XmlAttribute] public string BlockId;
        [XmlAttribute] public string Size;
    }

    public enum CommandMode
    {
        ReadWrite,
        ReadOnly,
        WriteOnly,
        Run,
        Other
    }

    public enum CommandFormat
    {
        Standard,
        PSOL
    }

    public class Command
    {
        [XmlAttribute] public string Id;
        [XmlAttribute] public string Description;
        [XmlAttribute] public CommandMode Type;
        /// <summary>
        /// All three masks are text. A value that does not parse, such as '0xZZ' or 'many', fails
        /// the load with a message naming the attribute and the value.
        /// </summary>
        [XmlAttribute] public string Mask;
        [XmlAttribute] public string ReadMask;
        [XmlAttribute] public string WriteMask;
        [XmlAttribute] public CommandFormat Format;
        /// <summary>
        /// The preamble fields must add up to exactly 20 bits and the data fields to no more than
        /// 2072 bits, or the platform load fails.
        /// </summary>
        [XmlElement("PreambleField")] public CommandField[] PreambleFields;
        [XmlElement("DataField")] public CommandField[] DataFields;
    }

    public enum CommandFieldMode
    {
        ReadWrite,
        ReadOnly,
        WriteOnly,
        Skip
    }

    /// <summary>
    /// A command field: a label field with an access mode.
    /// </summary>
    public class CommandField : LabelField
    {
        [XmlAttribute] public CommandFieldMode Type;
    }

    public class Application
    {
        [XmlAttribute] public string Name;
        [XmlAttribute] public string Description;
        [XmlAttribute] public string Platform;
        [XmlAttribute] public string FirmwareId = null;
        [XmlAttribute] public int SWInterfaceVersion = -1;
        [XmlElement("LocationSet")]
        public List<LocationSet> LocationSets = new List<LocationSet>();
        [XmlElement("Command")]
        public List<Command> Commands = new List<Command>();
    }

    public enum LabelMode
    {
        ROM,
        RW,
        WO
    }

    public class Label
    {
        [XmlAttribute] public string Id;
        [XmlAttribute] public string Address;
        [XmlAttribute] public int Offset = 0;
        [XmlAttribute] public LabelMode Type;
        [XmlAttribute] public string DefaultValue;
        [XmlAttribute] public string Description;
        [XmlElement("DataType")] public DataType DataType;
        [XmlElement("Field")] public LabelField[] Fields;
        [XmlElement("Value")] public Value[] Values;
    }

    public class LabelField
    {
        [XmlAttribute] public string Id;
        [XmlAttribute] public int Size;
        [XmlAttribute] public string DefaultValue;
        [XmlAttribute] public string Description;
        [XmlElement("DataType")] public DataType DataType;
        [XmlElement("Value")] public Value[] Values;
    }
}
