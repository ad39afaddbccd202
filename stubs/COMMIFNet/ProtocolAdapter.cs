// Stand-in for the maker's communication library: the protocol layer, which hands each call on to
// the emulated device.

namespace ZalteVan.COMMIFNet
{
    /// <summary>
    /// Talks to the device over the protocol the adapter was initialized for.
    /// </summary>
    public class ProtocolAdapter
    {
        private EmulatedDevice device;

        internal ProtocolAdapter(EmulatedDevice device)
        {
            this.device = device;
        }

        public int EEPROMSize { get { return device.EEPROM.Length; } }
        public int EEPROMPageSize { get { return device.EEPROMPageSize; } }

        public byte[] ReadHardwareCommand(int preamble, int lengthInBits)
        {
            return device.ReadCommand(device.HardwareCommands, preamble, lengthInBits);
        }

        public byte[] ReadFirmwareCommand(int preamble, int lengthInBits)
        {
            return device.ReadCommand(device.FirmwareCommands, preamble, lengthInBits);
        }

        public void WriteHardwareCommand(int preamble, byte[] data, int lengthInBits)
        {
            device.WriteCommand(device.HardwareCommands, preamble, data, lengthInBits);
        }

        public void WriteFirmwareCommand(int preamble, byte[] data, int lengthInBits, bool checkStatus)
        {
            device.WriteCommand(device.FirmwareCommands, preamble, data, lengthInBits);
        }

        public int[] ReadMemory(int bus, int address, int length, bool coma)
        {
            device.LastComa = coma;
            int[] memory = device.Bus(bus);
            int[] data = new int[length];
            for (int i = 0; i < length; i++)
                data[i] = memory[address + i];
            return data;
        }

        public void WriteMemory(int bus, int address, int[] data, bool coma)
        {
            device.LastComa = coma;
            int[] memory = device.Bus(bus);
            for (int i = 0; i < data.Length; i++)
                memory[address + i] = data[i] & 0xFFFFF;
        }

        public uint ReadICCode() { return device.ICCode; }
        public string ReadFirmwareId() { return device.FirmwareId; }
        public int ReadSWInterfaceVersion() { return device.SWInterfaceVersion; }

        public void SwitchToI2C(byte address)
        {
            device.I2CAddress = address;
        }

        public void Unlock(byte[] key)
        {
            device.Unlock(key);
        }

        public void Reset(uint program)
        {
            device.Program = program;
            device.ResetCount++;
        }

        public byte[] ReadEEPROM(int address, int length)
        {
            device.CheckUnlocked();
            byte[] data = new byte[length];
            System.Array.Copy(device.EEPROM, address, data, 0, length);
            return data;
        }

        public void WriteEEPROM(int address, byte[] data, int pageSize, int model, bool useImageDefinition,
            int spiClockSpeed)
        {
            device.CheckUnlocked();
            device.LastEEPROMWrite = new int[] { address, pageSize, model, useImageDefinition ? 1 : 0, spiClockSpeed };
            // The data goes a page of pageSize at a time; as a real EEPROM does, the device wraps
            // a page write that runs past the end of one of its own pages to that page's start.
            int length;
            for (int offset = 0; offset < data.Length; offset += length)
            {
                int start = address + offset;
                length = System.Math.Min(data.Length - offset, pageSize - start % pageSize);
                int page = start - start % device.EEPROMPageSize;
                for (int i = 0; i < length; i++)
                    device.EEPROM[page + (start - page + i) % device.EEPROMPageSize] = data[offset + i];
            }
        }

        public void WriteOTP(int address, ulong data)
        {
            device.CheckUnlocked();
            device.OTP[address] = data;
        }
    }
}
