// Stand-in for the maker's communication library: the adapter's protocols and ears.

namespace ZalteVan.COMMIFNet
{
    /// <summary>
    /// The serial protocol the adapter speaks to the device.
    /// </summary>
    public enum CommProtocol
    {
        SPI,
        I2C
    }

    /// <summary>
    /// The adapter's ear (channel) the device hangs on.
    /// </summary>
    public enum EarType
    {
        Left,
        Right
    }
}
