// Stand-in for the device on the programming adapter: it keeps the state that the protocol
// adapter reads and writes.

using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalteVan.COMMIFNet
{
    /// <summary>
    /// One emulated 20-bit signal processor with its EEPROM and OTP memory. Tests set its identity,
    /// sizes and key, and read back what the library handed it.
    /// </summary>
    public class EmulatedDevice
    {
        // Identity that the device reports.
        public uint ICCode { get; set; }
        public string FirmwareId { get; set; }
        public int SWInterfaceVersion { get; set; }

        public int[] XMemory { get; private set; }
        public int[] YMemory { get; private set; }
        public Dictionary<int, byte[]> HardwareCommands { get; private set; }
        public Dictionary<int, byte[]> FirmwareCommands { get; private set; }
        public Dictionary<int, ulong> OTP { get; private set; }
        public byte[] EEPROM { get; private set; }
        public int EEPROMPageSize { get; set; }

        /// <summary>
        /// While a key is set and has not been sent, memory, EEPROM and OTP access throw.
        /// </summary>
        public byte[] Key { get { return key; } set { key = value; unlocked = false; } }
        private byte[] key;
        private bool unlocked;

        // What the library last handed the device.
        public uint Program { get; set; }
        public int ResetCount { get; set; }
        public byte I2CAddress { get; set; }
        public bool LastComa { get; set; }
        /// <summary>
        /// Address, page size, model, image definition (1 or 0) and SPI clock speed of the last
        /// EEPROM write.
        /// </summary>
        public int[] LastEEPROMWrite { get; set; }

        public EmulatedDevice()
        {
            XMemory = new int[0x10000];
            YMemory = new int[0x10000];
            HardwareCommands = new Dictionary<int, byte[]>();
            FirmwareCommands = new Dictionary<int, byte[]>();
            OTP = new Dictionary<int, ulong>();
            SetEEPROMSize(0x20000);
            EEPROMPageSize = 128;
        }

        /// <summary>
        /// Gives the device an erased EEPROM of this many bytes.
        /// </summary>
        public void SetEEPROMSize(int size)
        {
            EEPROM = new byte[size];
            for (int i = 0; i < size; i++)
                EEPROM[i] = 0xFF;
        }

        internal int[] Bus(int bus)
        {
            CheckUnlocked();
            return bus == 0 ? XMemory : YMemory;
        }

        internal void Unlock(byte[] key)
        {
            if (this.key != null && key != null && this.key.SequenceEqual(key))
                unlocked = true;
        }

        internal void CheckUnlocked()
        {
            if (key != null && !unlocked)
                throw new InvalidOperationException("The device is locked.");
        }

        internal byte[] ReadCommand(Dictionary<int, byte[]> commands, int preamble, int lengthInBits)
        {
            byte[] data = new byte[(lengthInBits + 7) / 8];
            byte[] stored;
            if (commands.TryGetValue(preamble, out stored))
                Array.Copy(stored, data, Math.Min(stored.Length, data.Length));
            return data;
        }

        internal void WriteCommand(Dictionary<int, byte[]> commands, int preamble, byte[] data, int lengthInBits)
        {
            byte[] stored = new byte[(lengthInBits + 7) / 8];
            Array.Copy(data, stored, Math.Min(stored.Length, data.Length));
            commands[preamble] = stored;
        }
    }
}
