using System;
using System.IO;
using System.Xml.Schema;
using System.Runtime.InteropServices;
using System.Collections;
using ZalteVan.COMMIFNet;
using ZalteVan.COMMIFNet.Mvp.Xml;
using TestLib.FirmwareUpdater;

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

	/// <summary>
	/// IDispatch-only interfaces bind by name at run time, so member names are part of the contract
	/// seen by scripting clients.
	/// </summary>
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[Guid("418765B3-1884-4192-A415-0F00FABE9A1A")]
	public interface ITestLibHelper
	{
		GlobalPreferences GlobalPreferences { get; }
		IDataTypeCollection DataTypes {get;}
		MemoryBlock CreateMemoryBlock(
			uint bus, 
			uint address, 
			int[] data);

		EEPROMPage CreateEEPROMPage(
			uint address, 
			byte[] data);
		OTPPage CreateOTPPage(
			uint address,
			byte[] data);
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

	/// <summary>
	/// Declared at namespace level so other types in the namespace can raise the selection-changed
	/// event with this signature.
	/// </summary>
	public delegate void SelectedChangedEventHandler(object sender, SelectedChangedEventArgs e);
}
