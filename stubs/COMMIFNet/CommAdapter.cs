// Stand-in for the maker's communication library: the programming adapter, with one emulated
// device on it.

namespace ZalteVan.COMMIFNet
{
    /// <summary>
    /// The programming adapter. Its protocol adapter exists only once Initialize was called.
    /// </summary>
    public class CommAdapter
    {
        public EmulatedDevice Device { get; private set; }
        public ProtocolAdapter ProtocolAdapter { get; private set; }

        // What Initialize was handed; none of it changes how the emulated device answers.
        public CommProtocol Protocol { get; private set; }
        public EarType Ear { get; private set; }
        public bool EnableCRC { get; private set; }
        public bool GotoFastestBaud { get; private set; }
        public byte I2CAddress { get; private set; }
        public bool EnableI2CChecking { get; private set; }

        /// <summary>
        /// How many times TimingSDA was called.
        /// </summary>
        public int TimingSDACount { get; private set; }

        public CommAdapter()
        {
            Device = new EmulatedDevice();
        }

        public void Initialize(CommProtocol protocol, EarType ear, bool enableCRC, bool gotoFastestBaud,
            byte i2cAddress, bool enableI2CChecking)
        {
            Protocol = protocol;
            Ear = ear;
            EnableCRC = enableCRC;
            GotoFastestBaud = gotoFastestBaud;
            I2CAddress = i2cAddress;
            EnableI2CChecking = enableI2CChecking;
            ProtocolAdapter = new ProtocolAdapter(Device);
        }

        /// <summary>
        /// Re-times the SDA line; on the emulated device this is only counted.
        /// </summary>
        public void TimingSDA()
        {
            TimingSDACount++;
        }
    }
}
