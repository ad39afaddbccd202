using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Runtime.InteropServices;
using System.Collections;
using ZalteVan.COMMIFNet;

namespace ZalteVan.COMMIFNet.TestLibrary
{
	#region Interface Decleration
	// =====================================================================
	// Interfaces
	// =====================================================================

	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[Guid("9E62393F-F489-4f53-981E-FC97923597D8")]
	public interface ITestLib
	{
		IDataTypeCollection DataTypes {get;}
		IDSPPlatformCollection DSPPlatforms {get;}
		DSPPlatform CurrentDSPPlatform {get;}

		IApplicationCollection Applications {get;}
		Application CurrentApplication {get;}

		EarType Ear {get;set;}
		CommProtocol Protocol {get;set;}

		ICommandCollection Commands {get;}
		ILocationSetCollection LocationSets {get;}
		ILocationCollection Locations {get;}
		ISelectedLocationCollection SelectedLocations {get;}

		void ClearSelections();

		void SwitchToI2C();
		void InitDevice();

		void ReadLocations(
			bool coma);
		void WriteLocations(
			bool coma);

		int[] ReadControlBus(int bus, int address, int length);
		void WriteControlBus(int bus, int address, int[] data);
		/// <summary>
		/// The _VB variants take arrays by ref because Visual Basic clients pass arrays to COM
		/// methods by reference.
		/// </summary>
		void WriteControlBus_VB(int bus, int address, ref int[] data);

		void WriteBlocks(
			bool coma,
			MemoryBlockCollection blocks);

		MemoryBlockCollection LoadMemoryBlocksFromFile(string fileName);

		void SaveValuesToFile(string filename);
		void LoadValuesFromFile(string filename);

		void LoadConfiguratorHeader(
			string locationSet, 
			string filename);
		
		void UnlockDevice(byte[] key);
		/// <summary>
		/// Same by-ref array convention as WriteControlBus_VB.
		/// </summary>
		void UnlockDevice_VB(ref byte[] key);
		void UnlockDevice(string key);
		
		void DownloadFirmware(string filename);

		void ResetDevice(byte[] key, uint program);
		/// <summary>
		/// Takes int instead of uint for program, since Visual Basic has no unsigned integer type.
		/// </summary>
		void ResetDevice_VB(ref byte[] key, int program);
		void ResetDevice(string key, uint program);
		void ResetDevice_VB(string key, int program);

		void ResetDevice(uint program);

		FirmwareImage LoadGFWFile(string filename);
		/// <summary>
		/// The EEPROM loaders take eePageSize and optionally eeSize or a TextReader, so callers can
		/// give either a file name or an open reader.
		/// </summary>
		EEPROMPageCollection LoadEEPROMPages(
			string filename,
			TextReader reader,
			int eePageSize,
			int eeSize);
		OTPPageCollection LoadOTPPages(
			string filename,
			TextReader reader);
	
		void DumpEEPROM(string filename);

		EEPROMPageCollection ReadEEPROMPages(
			int eePageSize,
			int eeSize);
		
		void SaveEEPROMPages(
			string filename,
			EEPROMPageCollection pages);

		void RestoreEEPROM(string filename);

		EEPROMPageCollection LoadEEPROMPages(
			string filename,
			int eePageSize,
			int eeSize);
		
		EEPROMPageCollection LoadEEPROMPages(
			string filename,
			TextReader reader,
			int eePageSize);

		EEPROMPageCollection LoadEEPROMPages(
			string filename,
			int eePageSize);

		void WriteEEPROMPages(
			EEPROMPageCollection pages,
			int eePageSize);

		void LoadProgram(
			string filename,
			bool coma);

		void WriteFlashPages(string filename);

		IFirmwareUpdater LoadFirmwareUpdater(string dllPath);
		void DownloadFirmware(string filename, int startAddress, EEPROMModel overrideEepromModel);

        /// <summary>
        /// Overloads share one name, and IDispatch exposes only one member per name, so late-bound
        /// clients may not reach every overload.
        /// </summary>
        void DownloadFirmware(string filename, int startAddress, EEPROMModel overrideEepromModel, SPIClockSpeed spiClockSpeed);

        FirmwareImage LoadGFWFile(string filename, int eePageSize);
    
        void SetBootStubApplicationStatus(int statusTableAddress, int appNumber, bool valid);
        void WriteEEPROMPages(EEPROMPageCollection pages, int eePageSize, int startAddress, bool useGfwEepromDefinition, EEPROMModel overrideEepromModel);
        CommAdapter CommAdapter { get; set; }
        void WriteEEPROMPages(EEPROMPageCollection pages, int eePageSize, int startAddress, bool useGfwEepromDefinition, EEPROMModel overrideEepromModel, SPIClockSpeed spiClockSpeed);
    }

	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[Guid("3068C643-81BE-405c-A978-2B022A353410")]
	public interface IUpdateInfo
	{
		string FirmwareId{get;}
		string FirmwareVersion{get;}
	}

	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[Guid("BF4A4A11-6EEE-4bdf-BE32-804965A15047")]
	public interface IUpdateInfoCollection
	{
		int Count {get;}
		IUpdateInfo this[int index] {get;}
		bool Contains(IUpdateInfo value);
		int IndexOf(IUpdateInfo value);
		/// <summary>
		/// DispId -4 is the COM DISPID_NEWENUM slot, which lets scripting clients iterate the
		/// collection with For Each.
		/// </summary>
		[DispId(-4)]
		IEnumerator GetEnumerator();
	}
	#endregion

	#region Enums

		/// <summary>
		/// Exposed to COM with no explicit values, so members take 0 to 4 in declaration order;
		/// inserting or reordering members changes the numbers COM clients already pass.
		/// </summary>
		[ComVisible(true)]
		public enum SPIClockSpeed
		{
			/// <summary>
			/// Value 0, the enum default, so an SPIClockSpeed that was never set reads as
			/// Unspecified.
			/// </summary>
			Unspecified,
			DCLK,
			DCLK_DIV_2,
			DCLK_DIV_4,
			DCLK_DIV_8
		}
	#endregion

	#region Class

	/// <summary>
	/// The library's entry point: holds the configuration's data types, platforms and applications,
	/// and talks to the device through the adapter.
	/// </summary>
	[ComVisible(true)]
	[Guid("3C1D9E57-8A2B-4F06-B4E3-71D5C0A9E28F")]
	[ClassInterface(ClassInterfaceType.None)]
	public class TestLib : ITestLib
	{
		#region Static members

		/// <summary>
		/// Powers[n] is 2 to the power n, for n from 0 to 32.
		/// </summary>
		public static long[] Powers { get; private set; }

		/// <summary>
		/// The data types of the configuration last loaded.
		/// </summary>
		public static DataTypeCollection DataTypes { get; private set; }
		IDataTypeCollection ITestLib.DataTypes { get { return DataTypes; } }

		public static GlobalPreferences GlobalPreferences { get; private set; }

		static TestLib()
		{
			Powers = new long[33];
			for (int i = 0; i < Powers.Length; i++)
				Powers[i] = 1L << i;
			DataTypes = new DataTypeCollection();
			GlobalPreferences = new GlobalPreferences();
		}

		/// <summary>
		/// The folder that holds TestLibrary.dll, its Config folder and the data types' assemblies.
		/// </summary>
		private static string BinPath
		{
			get { return Path.GetDirectoryName(typeof(TestLib).Assembly.Location); }
		}

		#endregion

		#region Properties

		public DSPPlatformCollection DSPPlatforms { get; private set; }
		IDSPPlatformCollection ITestLib.DSPPlatforms { get { return DSPPlatforms; } }
		public DSPPlatform CurrentDSPPlatform { get; internal set; }

		public ApplicationCollection Applications { get; private set; }
		IApplicationCollection ITestLib.Applications { get { return Applications; } }
		public Application CurrentApplication { get; internal set; }

		public EarType Ear { get; set; }
		public CommProtocol Protocol { get; set; }
		public CommAdapter CommAdapter { get; set; }

		public CommandCollection Commands { get; internal set; }
		ICommandCollection ITestLib.Commands { get { return Commands; } }
		public LocationSetCollection LocationSets { get; internal set; }
		ILocationSetCollection ITestLib.LocationSets { get { return LocationSets; } }
		public LocationCollection Locations { get; internal set; }
		ILocationCollection ITestLib.Locations { get { return Locations; } }
		/// <summary>
		/// Read-only view of InternalSelectedLocations, which LocationSelectedChanged keeps.
		/// </summary>
		public SelectedLocationCollection SelectedLocations { get; internal set; }
		ISelectedLocationCollection ITestLib.SelectedLocations { get { return SelectedLocations; } }
		internal List<Location> InternalSelectedLocations { get; set; }

		/// <summary>
		/// Raised by WriteBlocks after each block; a handler's Cancel stops the rest.
		/// </summary>
		public event EventHandler<ProgressUpdatedEventArgs> ProgressUpdated;

		/// <summary>
		/// The adapter's protocol layer, through which every call that talks to the device goes.
		/// </summary>
		private ProtocolAdapter Adapter
		{
			get
			{
				if (CommAdapter.ProtocolAdapter == null)
				{
					throw new InvalidOperationException("The device must be initialized by "
						+ "calling InitDevice before further communication.");
				}
				return CommAdapter.ProtocolAdapter;
			}
		}

		#endregion

		#region Configuration

		/// <summary>
		/// Loads every configuration file in the Config folder beside TestLibrary.dll.
		/// </summary>
		public TestLib()
		{
			LoadConfig(Path.Combine(BinPath, "Config"));
			Commands = new CommandCollection();
			LocationSets = new LocationSetCollection();
			Locations = new LocationCollection(false);
			InternalSelectedLocations = new List<Location>();
			SelectedLocations = new SelectedLocationCollection(InternalSelectedLocations);
			CurrentDSPPlatform = null;
			CurrentApplication = null;
			Protocol = CommProtocol.SPI;
			Ear = EarType.Left;
			CommAdapter = new CommAdapter();
		}

		/// <summary>
		/// Replaces the data types, platforms and applications with those of every *.xml file in
		/// configPath. The data types' assemblies are looked for beside TestLibrary.dll.
		/// </summary>
		internal void LoadConfig(string configPath)
		{
			DataTypeCollection dataTypes = new DataTypeCollection();
			List<DSPPlatform> platforms = new List<DSPPlatform>();
			List<Application> applications = new List<Application>();
			string[] files = Directory.GetFiles(configPath, "*.xml");
			Array.Sort(files, StringComparer.Ordinal);
			foreach (string file in files)
			{
				XML.TestLibConfig config = ReadConfigFile(file);
				foreach (XML.DataType type in config.DataTypes)
					dataTypes.Add(new DataType(type.Name, type.ClassName, type.AssemblyName, BinPath));
				foreach (XML.DSPPlatform platform in config.DSPPlatforms)
				{
					uint icCode;
					try
					{
						icCode = ParseNumber(platform.ICCode);
					}
					catch
					{
						throw new ConfigFileError(file, "Invalid ICCode '" + platform.ICCode + "' specified in platform '" + platform.Name + "'.");
					}
					platforms.Add(new DSPPlatform(this, platform.Name, platform.Description, icCode, platform));
				}
				foreach (XML.Application app in config.Applications)
					applications.Add(new Application(this, app.Name, app.Description, app.Platform, app.FirmwareId, app.SWInterfaceVersion, app));
			}
			DataTypes = dataTypes;
			DSPPlatforms = new DSPPlatformCollection(platforms);
			Applications = new ApplicationCollection(applications);
		}

		private static XML.TestLibConfig ReadConfigFile(string file)
		{
			try
			{
				using (XmlReader reader = XmlReader.Create(file))
				{
					try
					{
						return (XML.TestLibConfig)new XmlSerializer(typeof(XML.TestLibConfig)).Deserialize(reader);
					}
					catch (InvalidOperationException ex)
					{
						// The serializer's own message only says where; the inner one says what.
						string message = (ex.InnerException ?? ex).Message;
						throw new ConfigFileError(file, ((IXmlLineInfo)reader).LineNumber.ToString(), message);
					}
				}
			}
			catch (IOException ex)
			{
				throw new ConfigFileError(file, ex.Message);
			}
		}

		#endregion

		#region Selection

		/// <summary>
		/// Hooked to every loaded location's SelectedChanged, so InternalSelectedLocations holds the
		/// selected locations in the order they were selected.
		/// </summary>
		internal void LocationSelectedChanged(object sender, SelectedChangedEventArgs e)
		{
			if (e.Location.Selected)
				InternalSelectedLocations.Add(e.Location);
			else
				InternalSelectedLocations.Remove(e.Location);
		}

		public void ClearSelections()
		{
			foreach (Location loc in InternalSelectedLocations.ToArray())
				loc.Selected = false;
		}

		#endregion

		#region Device

		/// <summary>
		/// Connects to the device, then loads the platform of its IC code and the application of
		/// its firmware ID and interface version.
		/// </summary>
		public void InitDevice()
		{
			InitAdapter();
			uint icCode = Adapter.ReadICCode();
			string firmwareId = Adapter.ReadFirmwareId();
			int swInterfaceVersion = Adapter.ReadSWInterfaceVersion();

			DSPPlatform platform = DSPPlatforms.FirstOrDefault(p => p.ICCode == icCode || p.FlippedICCode == icCode);
			if (platform == null)
				throw new UnrecognizedDSPPlatformException();
			platform.Load();

			bool firmwareIdFound = false;
			foreach (Application app in Applications)
			{
				if (app.Platform != platform.Name || (app.FirmwareId != null && app.FirmwareId != firmwareId))
					continue;
				firmwareIdFound = true;
				if (app.SWInterfaceVersion == -1 || app.SWInterfaceVersion == swInterfaceVersion)
				{
					app.Load();
					return;
				}
			}
			// With UseKernelIfUnknown the platform alone stays loaded.
			if (GlobalPreferences.UseKernelIfUnknown)
				return;
			if (firmwareIdFound)
				throw new UnrecognizedApplicationVersionException();
			throw new UnrecognizedApplicationException();
		}

		private void InitAdapter()
		{
			CommAdapter.Initialize(Protocol, Ear, GlobalPreferences.EnableCRC, GlobalPreferences.GotoFastestSDABaud,
				GlobalPreferences.I2CAddress, GlobalPreferences.EnableI2CChecking);
		}

		/// <summary>
		/// Tells the device to answer on I2C at GlobalPreferences.I2CAddress, and reconnects on I2C.
		/// </summary>
		public void SwitchToI2C()
		{
			Adapter.SwitchToI2C(GlobalPreferences.I2CAddress);
			Protocol = CommProtocol.I2C;
			InitAdapter();
		}

		public void UnlockDevice(byte[] key)
		{
			Adapter.Unlock(key);
		}

		public void UnlockDevice_VB(ref byte[] key)
		{
			UnlockDevice(key);
		}

		/// <summary>
		/// The key as hexadecimal digits, two a byte.
		/// </summary>
		public void UnlockDevice(string key)
		{
			UnlockDevice(Convert.FromHexString(key));
		}

		public void ResetDevice(uint program)
		{
			Adapter.Reset(program);
		}

		public void ResetDevice(byte[] key, uint program)
		{
			UnlockDevice(key);
			ResetDevice(program);
		}

		public void ResetDevice_VB(ref byte[] key, int program)
		{
			ResetDevice(key, (uint)program);
		}

		public void ResetDevice(string key, uint program)
		{
			UnlockDevice(key);
			ResetDevice(program);
		}

		public void ResetDevice_VB(string key, int program)
		{
			ResetDevice(key, (uint)program);
		}

		#endregion

		#region Locations and memory

		/// <summary>
		/// Reads every selected location that is not WriteOnly: its Value becomes bits
		/// FromBit..ToBit of its word.
		/// </summary>
		public void ReadLocations(bool coma)
		{
			List<Location> locs = InternalSelectedLocations.FindAll(loc => loc.AccessMode != AccessMode.WriteOnly);
			SortedDictionary<ulong, uint> words = ReadWords(locs, coma);
			foreach (Location loc in locs)
			{
				uint mask = (uint)(Powers[loc.ToBit - loc.FromBit + 1] - 1);
				loc.Value = (words[WordKey(loc)] >> loc.FromBit) & mask;
			}
		}

		/// <summary>
		/// Writes every selected location that is not ReadOnly into bits FromBit..ToBit of its word,
		/// whose other bits keep the value read from the device.
		/// </summary>
		public void WriteLocations(bool coma)
		{
			List<Location> locs = InternalSelectedLocations.FindAll(loc => loc.AccessMode != AccessMode.ReadOnly);
			SortedDictionary<ulong, uint> words = ReadWords(locs, coma);
			bool reInitSDA = false;
			foreach (Location loc in locs)
			{
				uint mask = (uint)(Powers[loc.ToBit - loc.FromBit + 1] - 1);
				ulong key = WordKey(loc);
				words[key] = (words[key] & ~(mask << loc.FromBit)) | ((loc.Value & mask) << loc.FromBit);
				if (CurrentDSPPlatform.SDAAffectingRegisters.Contains(loc.Name))
					reInitSDA = true;
			}
			ForEachRun(words, (key, length) =>
			{
				int[] data = new int[length];
				for (int i = 0; i < length; i++)
					data[i] = (int)words[key + (ulong)i];
				Adapter.WriteMemory((int)(key >> 32), (int)(uint)key, data, coma);
			});
			// for SPI, re-initialize the SDA after writing a register that affects it, as
			// Command.Write does for commands
			if (Protocol == CommProtocol.SPI && reInitSDA)
				CommAdapter.TimingSDA();
		}

		/// <summary>
		/// A location's word as a key that sorts by bus, then address.
		/// </summary>
		private static ulong WordKey(Location loc)
		{
			return ((ulong)loc.Bus << 32) | loc.Address;
		}

		/// <summary>
		/// Reads the words of locs from the device, keyed by WordKey.
		/// </summary>
		private SortedDictionary<ulong, uint> ReadWords(List<Location> locs, bool coma)
		{
			ProtocolAdapter adapter = Adapter;
			SortedDictionary<ulong, uint> words = new SortedDictionary<ulong, uint>();
			foreach (Location loc in locs)
				words[WordKey(loc)] = 0;
			ForEachRun(words, (key, length) =>
			{
				int[] data = adapter.ReadMemory((int)(key >> 32), (int)(uint)key, length, coma);
				for (int i = 0; i < length; i++)
					words[key + (ulong)i] = (uint)data[i];
			});
			return words;
		}

		/// <summary>
		/// Calls transfer once for each run of adjacent addresses on one bus, with the run's first
		/// key and its length, so that each run goes in one transfer.
		/// </summary>
		private static void ForEachRun(SortedDictionary<ulong, uint> words, Action<ulong, int> transfer)
		{
			List<ulong> keys = new List<ulong>(words.Keys);
			int length;
			for (int start = 0; start < keys.Count; start += length)
			{
				length = 1;
				while (start + length < keys.Count && keys[start + length] == keys[start] + (ulong)length)
					length++;
				transfer(keys[start], length);
			}
		}

		/// <summary>
		/// Raw words; bus 0 is X and 1 is Y.
		/// </summary>
		public int[] ReadControlBus(int bus, int address, int length)
		{
			return Adapter.ReadMemory(bus, address, length, false);
		}

		public void WriteControlBus(int bus, int address, int[] data)
		{
			Adapter.WriteMemory(bus, address, data, false);
		}

		public void WriteControlBus_VB(int bus, int address, ref int[] data)
		{
			WriteControlBus(bus, address, data);
		}

		/// <summary>
		/// Writes each block's Data at its Bus and Address, raising ProgressUpdated after each.
		/// </summary>
		public void WriteBlocks(bool coma, MemoryBlockCollection blocks)
		{
			ProtocolAdapter adapter = Adapter;
			for (int i = 0; i < blocks.Count; i++)
			{
				IMemoryBlock block = blocks[i];
				adapter.WriteMemory(block.Bus, block.Address, block.Data, coma);
				EventHandler<ProgressUpdatedEventArgs> handler = ProgressUpdated;
				if (handler != null)
				{
					ProgressUpdatedEventArgs args = new ProgressUpdatedEventArgs(i + 1, blocks.Count);
					handler(this, args);
					if (args.Cancel)
						return;
				}
			}
		}

		public void LoadProgram(string filename, bool coma)
		{
			WriteBlocks(coma, LoadMemoryBlocksFromFile(filename));
		}

		#endregion

		#region EEPROM, OTP and firmware

		/// <summary>
		/// The first eeSize bytes of the EEPROM as pages of eePageSize bytes.
		/// </summary>
		public EEPROMPageCollection ReadEEPROMPages(int eePageSize, int eeSize)
		{
			ProtocolAdapter adapter = Adapter;
			EEPROMPageCollection pages = new EEPROMPageCollection();
			for (int address = 0; address < eeSize; address += eePageSize)
				pages.Add(new EEPROMPage((uint)address, adapter.ReadEEPROM(address, Math.Min(eePageSize, eeSize - address))));
			return pages;
		}

		public void WriteEEPROMPages(EEPROMPageCollection pages, int eePageSize)
		{
			WriteEEPROMPages(pages, eePageSize, 0, false, EEPROMModel.Unspecified);
		}

		public void WriteEEPROMPages(EEPROMPageCollection pages, int eePageSize, int startAddress, bool useGfwEepromDefinition, EEPROMModel overrideEepromModel)
		{
			WriteEEPROMPages(pages, eePageSize, startAddress, useGfwEepromDefinition, overrideEepromModel, SPIClockSpeed.Unspecified);
		}

		/// <summary>
		/// Writes each page's Data at its Address + startAddress; with
		/// GlobalPreferences.VerifyNVMWrites each page is read back and compared.
		/// </summary>
		public void WriteEEPROMPages(EEPROMPageCollection pages, int eePageSize, int startAddress, bool useGfwEepromDefinition, EEPROMModel overrideEepromModel, SPIClockSpeed spiClockSpeed)
		{
			ProtocolAdapter adapter = Adapter;
			foreach (EEPROMPage page in pages)
			{
				int address = (int)page.Address + startAddress;
				adapter.WriteEEPROM(address, page.Data, eePageSize, (int)overrideEepromModel, useGfwEepromDefinition, (int)spiClockSpeed);
				if (GlobalPreferences.VerifyNVMWrites && !adapter.ReadEEPROM(address, page.Data.Length).SequenceEqual(page.Data))
					throw new IOException("EEPROM verification failed for the page at address 0x" + address.ToString("X") + ".");
			}
		}

		/// <summary>
		/// Saves the whole EEPROM as raw bytes.
		/// </summary>
		public void DumpEEPROM(string filename)
		{
			byte[] data = Adapter.ReadEEPROM(0, Adapter.EEPROMSize);
			try
			{
				File.WriteAllBytes(filename, data);
			}
			catch (IOException ex)
			{
				throw new FileIOError(filename, ex);
			}
		}

		/// <summary>
		/// Writes the raw bytes of a DumpEEPROM file back from address 0.
		/// </summary>
		public void RestoreEEPROM(string filename)
		{
			ProtocolAdapter adapter = Adapter;
			byte[] data;
			try
			{
				data = File.ReadAllBytes(filename);
			}
			catch (IOException ex)
			{
				throw new FileIOError(filename, ex);
			}
			WriteEEPROMPages(new EEPROMPageCollection { new EEPROMPage(0, data) }, adapter.EEPROMPageSize);
		}

		/// <summary>
		/// Writes the pages of an EEPROM page file, paged with the adapter's page size.
		/// </summary>
		public void WriteFlashPages(string filename)
		{
			int pageSize = Adapter.EEPROMPageSize;
			WriteEEPROMPages(LoadEEPROMPages(filename, pageSize), pageSize);
		}

		/// <summary>
		/// Marks an application valid (1) or not (0) in the boot stub's status table.
		/// </summary>
		public void SetBootStubApplicationStatus(int statusTableAddress, int appNumber, bool valid)
		{
			EEPROMPage status = new EEPROMPage((uint)(statusTableAddress + appNumber), new byte[] { (byte)(valid ? 1 : 0) });
			WriteEEPROMPages(new EEPROMPageCollection { status }, Adapter.EEPROMPageSize);
		}

		public void DownloadFirmware(string filename)
		{
			DownloadFirmware(filename, 0, EEPROMModel.Unspecified);
		}

		public void DownloadFirmware(string filename, int startAddress, EEPROMModel overrideEepromModel)
		{
			DownloadFirmware(filename, startAddress, overrideEepromModel, SPIClockSpeed.Unspecified);
		}

		/// <summary>
		/// Writes a firmware image's EEPROM and OTP pages to the device; an image for another IC
		/// code is refused.
		/// </summary>
		public void DownloadFirmware(string filename, int startAddress, EEPROMModel overrideEepromModel, SPIClockSpeed spiClockSpeed)
		{
			ProtocolAdapter adapter = Adapter;
			FirmwareImage image = LoadGFWFile(filename);
			// An ICCode of 0 means the image does not say.
			if (image.ICCode != 0 && image.ICCode != CurrentDSPPlatform.ICCode && image.ICCode != CurrentDSPPlatform.FlippedICCode)
				throw new IncompatibilityException("The firmware image for IC code 0x" + image.ICCode.ToString("X2") + " is not compatible with the loaded DSP Platform.");
			WriteEEPROMPages(image.EEPROMPages, image.EEPageSize, startAddress, true, overrideEepromModel, spiClockSpeed);
			foreach (OTPPage page in image.OTPPages)
				adapter.WriteOTP((int)page.Address, page.Data);
		}

		/// <summary>
		/// Creates the first public class of the assembly at dllPath that implements
		/// IFirmwareUpdater, with its TestLib set to this library.
		/// </summary>
		public IFirmwareUpdater LoadFirmwareUpdater(string dllPath)
		{
			Assembly assembly;
			try
			{
				assembly = Assembly.LoadFrom(dllPath);
			}
			catch (BadImageFormatException ex)
			{
				throw new FileFormatError(dllPath, ex);
			}
			catch (IOException ex)
			{
				throw new FileIOError(dllPath, ex);
			}
			foreach (Type type in assembly.GetExportedTypes())
			{
				if (type.IsClass && !type.IsAbstract && typeof(IFirmwareUpdater).IsAssignableFrom(type))
				{
					IFirmwareUpdater updater = (IFirmwareUpdater)Activator.CreateInstance(type);
					updater.TestLib = this;
					return updater;
				}
			}
			throw new FileFormatError(dllPath, "No public class implements IFirmwareUpdater.");
		}

		#endregion

		#region Files

		/// <summary>
		/// Reads a .lod file: "_DATA X 8000" starts a block on bus X or Y at a hexadecimal address,
		/// the lines after it hold hexadecimal words, "_END" ends the file and other lines that
		/// start with '_' are skipped.
		/// </summary>
		public MemoryBlockCollection LoadMemoryBlocksFromFile(string fileName)
		{
			List<MemoryBlock> blocks = new List<MemoryBlock>();
			List<List<uint>> blockData = new List<List<uint>>();
			ParseFile(fileName, text =>
			{
				string[] items = text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				if (text.StartsWith("_END"))
					return false;
				if (text.StartsWith("_DATA"))
				{
					int bus = Array.IndexOf(new string[] { "X", "Y" }, items.Length == 3 ? items[1] : null);
					if (bus < 0)
						throw new FormatException("Expected '_DATA X address' or '_DATA Y address'.");
					blocks.Add(new MemoryBlock((uint)bus, Convert.ToUInt32(items[2], 16), null));
					blockData.Add(new List<uint>());
				}
				else if (!text.StartsWith("_"))
				{
					foreach (string item in items)
					{
						uint word = Convert.ToUInt32(item, 16);
						if (blockData.Count == 0 || word > 0xFFFFF)
							throw new FormatException("Invalid data word '" + item + "'.");
						blockData[blockData.Count - 1].Add(word);
					}
				}
				return true;
			});
			for (int i = 0; i < blocks.Count; i++)
				blocks[i].Data = blockData[i].ToArray();
			return new MemoryBlockCollection(blocks);
		}

		/// <summary>
		/// Writes a line "Name=0x1F2A3" for each location.
		/// </summary>
		public void SaveValuesToFile(string filename)
		{
			using (StreamWriter writer = CreateText(filename))
			{
				foreach (Location loc in Locations)
					writer.WriteLine(loc.Name + "=0x" + loc.Value.ToString("X5"));
			}
		}

		public void LoadValuesFromFile(string filename)
		{
			ParseFile(filename, text =>
			{
				if (text.Trim().Length == 0)
					return true;
				string[] pair = text.Split('=');
				if (pair.Length != 2 || !Locations.Contains(pair[0].Trim()))
					throw new FormatException("Expected 'Name=Value' with the name of a location.");
				Locations[pair[0].Trim()].Value = ParseNumber(pair[1]);
				return true;
			});
		}

		/// <summary>
		/// Sets the named set's locations from the lines "#define NAME VALUE" whose NAME is one of
		/// their ShortNames; other lines and names are skipped.
		/// </summary>
		public void LoadConfiguratorHeader(string locationSet, string filename)
		{
			LocationSet set = LocationSets[locationSet];
			ParseFile(filename, text =>
			{
				string[] items = text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				if (items.Length >= 3 && items[0] == "#define")
				{
					Location loc = set.Locations.FirstOrDefault(l => l.ShortName == items[1]);
					if (loc != null)
						loc.Value = ParseNumber(items[2]);
				}
				return true;
			});
		}

		/// <summary>
		/// Reads a firmware image: "Key=Value" header lines, then "[EEPROM]" and EEPROM pages, then
		/// optionally "[OTP]" and OTP pages.
		/// </summary>
		public FirmwareImage LoadGFWFile(string filename)
		{
			return LoadGFWFile(filename, -1);
		}

		/// <summary>
		/// As LoadGFWFile(filename), with the EEPROM paged with eePageSize, which the image then
		/// records.
		/// </summary>
		public FirmwareImage LoadGFWFile(string filename, int eePageSize)
		{
			FirmwareImage image = new FirmwareImage();
			using (StreamReader reader = OpenText(filename))
			{
				int line = 0;
				ParseLines(filename, reader, ref line, text =>
				{
					text = text.Trim();
					if (text == "[EEPROM]")
						return false;
					if (text.Length == 0)
						return true;
					string[] pair = text.Split('=');
					if (pair.Length != 2)
						throw new FormatException("Expected 'Key=Value' or [EEPROM].");
					int value = (int)ParseNumber(pair[1]);
					switch (pair[0].Trim())
					{
						case "Version": image.Version = value; break;
						case "Platform": image.Platform = value; break;
						case "ICCode": image.ICCode = checked((byte)value); break;
						case "EESize": image.EESize = value; break;
						case "EEPageSize": image.EEPageSize = value; break;
						case "BootloaderVersion": image.BootloaderVersion = value; break;
						default: throw new FormatException("Unknown key '" + pair[0] + "'.");
					}
					return true;
				});
				if (eePageSize > 0)
					image.EEPageSize = eePageSize;
				if (image.EEPageSize <= 0)
					throw new FileFormatError(filename, "No EEPageSize given.");
				image.EEPROMPages = ReadEEPROMPageRecords(filename, reader, ref line, image.EEPageSize, image.EESize);
				bool otp = false;
				ParseLines(filename, reader, ref line, text =>
				{
					if (text.Trim().Length == 0)
						return true;
					if (text.Trim() != "[OTP]")
						throw new FormatException("Expected [OTP] after the EEPROM pages.");
					otp = true;
					return false;
				});
				if (otp)
					image.OTPPages = ReadOTPPageRecords(filename, reader, ref line);
			}
			return image;
		}

		public EEPROMPageCollection LoadEEPROMPages(string filename, int eePageSize)
		{
			return LoadEEPROMPages(filename, null, eePageSize, -1);
		}

		public EEPROMPageCollection LoadEEPROMPages(string filename, int eePageSize, int eeSize)
		{
			return LoadEEPROMPages(filename, null, eePageSize, eeSize);
		}

		public EEPROMPageCollection LoadEEPROMPages(string filename, TextReader reader, int eePageSize)
		{
			return LoadEEPROMPages(filename, reader, eePageSize, -1);
		}

		/// <summary>
		/// Reads Intel HEX from reader, or from the file where reader is null, up to the end-of-file
		/// record, as pages of eePageSize bytes; a byte at or past eeSize, where eeSize is above 0,
		/// is an error.
		/// </summary>
		public EEPROMPageCollection LoadEEPROMPages(string filename, TextReader reader, int eePageSize, int eeSize)
		{
			if (reader == null)
			{
				using (StreamReader file = OpenText(filename))
					return LoadEEPROMPages(filename, file, eePageSize, eeSize);
			}
			int line = 0;
			return ReadEEPROMPageRecords(filename, reader, ref line, eePageSize, eeSize);
		}

		/// <summary>
		/// Reads Intel HEX whose data records hold 8 bytes each, one OTP page a record.
		/// </summary>
		public OTPPageCollection LoadOTPPages(string filename, TextReader reader)
		{
			if (reader == null)
			{
				using (StreamReader file = OpenText(filename))
					return LoadOTPPages(filename, file);
			}
			int line = 0;
			return ReadOTPPageRecords(filename, reader, ref line);
		}

		/// <summary>
		/// Writes the pages as Intel HEX: 16 data bytes a record, an 04 record where the upper 16
		/// address bits change, then the end-of-file record.
		/// </summary>
		public void SaveEEPROMPages(string filename, EEPROMPageCollection pages)
		{
			using (StreamWriter writer = CreateText(filename))
			{
				uint upper = 0;
				foreach (EEPROMPage page in pages)
				{
					int length;
					for (int offset = 0; offset < page.Data.Length; offset += length)
					{
						uint address = page.Address + (uint)offset;
						if ((address >> 16) != upper)
						{
							upper = address >> 16;
							WriteHexRecord(writer, 0, 4, new byte[] { (byte)(upper >> 8), (byte)upper });
						}
						length = (int)Math.Min(Math.Min(16, page.Data.Length - offset), 0x10000 - (address & 0xFFFF));
						byte[] data = new byte[length];
						Array.Copy(page.Data, offset, data, 0, length);
						WriteHexRecord(writer, address, 0, data);
					}
				}
				WriteHexRecord(writer, 0, 1, new byte[0]);
			}
		}

		private static EEPROMPageCollection ReadEEPROMPageRecords(string filename, TextReader reader, ref int line, int eePageSize, int eeSize)
		{
			SortedDictionary<uint, byte[]> pages = new SortedDictionary<uint, byte[]>();
			ReadHexRecords(filename, reader, ref line, (address, data) =>
			{
				foreach (byte value in data)
				{
					if (eeSize > 0 && address >= eeSize)
						throw new FormatException("The byte at 0x" + address.ToString("X") + " lies past the EEPROM size.");
					uint pageAddress = address - address % (uint)eePageSize;
					if (!pages.ContainsKey(pageAddress))
					{
						pages[pageAddress] = new byte[eePageSize];
						Array.Fill(pages[pageAddress], (byte)0xFF);
					}
					pages[pageAddress][address - pageAddress] = value;
					address++;
				}
			});
			EEPROMPageCollection result = new EEPROMPageCollection();
			foreach (KeyValuePair<uint, byte[]> page in pages)
				result.Add(new EEPROMPage(page.Key, page.Value));
			return result;
		}

		private static OTPPageCollection ReadOTPPageRecords(string filename, TextReader reader, ref int line)
		{
			OTPPageCollection pages = new OTPPageCollection();
			ReadHexRecords(filename, reader, ref line, (address, data) =>
			{
				if (data.Length != 8)
					throw new FormatException("An OTP record must hold 8 bytes.");
				pages.Add(new TestLibHelper().CreateOTPPage(address, data));
			});
			return pages;
		}

		/// <summary>
		/// Reads Intel HEX records up to and including the end-of-file record, handing each data
		/// record's full address and bytes to record.
		/// </summary>
		private static void ReadHexRecords(string filename, TextReader reader, ref int line, Action<uint, byte[]> record)
		{
			uint upper = 0;
			ParseLines(filename, reader, ref line, text =>
			{
				text = text.Trim();
				if (text.Length == 0)
					return true;
				if (!text.StartsWith(":"))
					throw new FormatException("Expected a record starting with ':'.");
				byte[] bytes = Convert.FromHexString(text.Substring(1));
				if (bytes.Length < 5 || bytes.Length != bytes[0] + 5)
					throw new FormatException("Invalid record length.");
				byte sum = 0;
				foreach (byte value in bytes)
					sum += value;
				if (sum != 0)
					throw new FormatException("Invalid checksum.");
				byte[] data = new byte[bytes[0]];
				Array.Copy(bytes, 4, data, 0, data.Length);
				switch (bytes[3])
				{
					case 0:
						record((upper << 16) | (uint)(bytes[1] << 8 | bytes[2]), data);
						return true;
					case 1:
						return false;
					case 4:
						upper = (uint)(data[0] << 8 | data[1]);
						return true;
					default:
						throw new FormatException("Unsupported record type " + bytes[3] + ".");
				}
			});
		}

		private static void WriteHexRecord(TextWriter writer, uint address, byte type, byte[] data)
		{
			byte[] record = new byte[data.Length + 5];
			record[0] = (byte)data.Length;
			record[1] = (byte)(address >> 8);
			record[2] = (byte)address;
			record[3] = type;
			data.CopyTo(record, 4);
			byte sum = 0;
			foreach (byte value in record)
				sum += value;
			record[record.Length - 1] = (byte)-sum;
			writer.WriteLine(":" + Convert.ToHexString(record));
		}

		/// <summary>
		/// Reads a number written as hexadecimal with 0x, or as decimal.
		/// </summary>
		private static uint ParseNumber(string text)
		{
			text = text.Trim();
			if (text.ToLowerInvariant().StartsWith("0x"))
				return Convert.ToUInt32(text, 16);
			return Convert.ToUInt32(text);
		}

		/// <summary>
		/// Opens a text file; one that can't be read is a FileIOError.
		/// </summary>
		private static StreamReader OpenText(string filename)
		{
			try
			{
				return new StreamReader(filename);
			}
			catch (IOException ex)
			{
				throw new FileIOError(filename, ex);
			}
		}

		private static StreamWriter CreateText(string filename)
		{
			try
			{
				return new StreamWriter(filename);
			}
			catch (IOException ex)
			{
				throw new FileIOError(filename, ex);
			}
		}

		private static void ParseFile(string filename, Func<string, bool> parse)
		{
			using (StreamReader reader = OpenText(filename))
			{
				int line = 0;
				ParseLines(filename, reader, ref line, parse);
			}
		}

		/// <summary>
		/// Hands each line to parse until parse returns false or the text ends; line counts the
		/// lines read. What parse throws becomes a FileFormatError that names the line.
		/// </summary>
		private static void ParseLines(string filename, TextReader reader, ref int line, Func<string, bool> parse)
		{
			string text;
			while ((text = reader.ReadLine()) != null)
			{
				line++;
				bool more;
				try
				{
					more = parse(text);
				}
				catch (Exception ex)
				{
					throw new FileFormatError(filename, "Line " + line + ": " + ex.Message);
				}
				if (!more)
					return;
			}
		}

		#endregion
	}

	#endregion

	/// <summary>
	/// Declared at namespace level so other types in the namespace can raise the selection-changed
	/// event with this signature.
	/// </summary>
	public delegate void SelectedChangedEventHandler(object sender, SelectedChangedEventArgs e);
}
