using System;
using System.Xml;

namespace ZalteVan.COMMIFNet.TestLibrary
{
    /// <summary>
    /// Compensates for the non-standard floating point presentation used by the OCL block.
    /// 
    /// The incoming floating point value is interpretted as a floating point number
    /// representing power in decibels rather linear multipliers.
    /// 
    /// The coefficient, 'a', becomes:
    /// 
    /// n = floor(log2(10^(Inbits/20))) -- gain to power, then floating point with integer exponent.
    /// m = round(64*(2^(log2(10^(Inbits/20))) - 2^(n)))
    /// o = ((n & 31) << 6) | (m & 63)
    /// a = (o & 2047) << 6;
    /// </summary>
    class OCLGain
    {
        #region IXmlValueTranslator Members

        public uint ConvertToUInt(string s, object configObject)
        {
            double dB;
            if (double.TryParse(s, out dB))
            {
                // Convert from decibels to linear before encoding.
                double linear = Math.Pow(10.0, dB / 20.0);

                // Crappy floating point representation uses integer part as unbiased exponent
                double log2 = Math.Log(linear) / Math.Log(2.0);
                // Floor, not truncation, so gains below 0 dB give a negative exponent; -6 dB gives
                // log2 of about -0.997 and n = -1.
                int n = (int)Math.Floor(log2);

                // 6-bits of ~base two fractional, sort of.
                double fract = Math.Pow(2.0, log2 - n);
                // Subtracting the implicit leading one leaves a fraction in [0, 1), stored as
                // 64ths.
                fract = fract - 1.0;
                int frac = (int)Math.Round(fract * 64.0);  // Can round up, so be careful there.
                // A fraction that rounds to 64/64 carries into the exponent, so the 6-bit field
                // never holds 64; 5.9 dB rounds this way to n = 1, frac = 0.
                if (frac == 64)
                {
                    frac = 0;
                    ++n;
                }

                // Cram it all together and return.
                int computed = ((n & 31) << 6) | frac;
                // Only the low 11 bits are kept, then shifted up by 6, so exponents outside
                // -16..15 wrap silently.
                return (uint)(((uint)computed & 0x7ff) << 6);
            }
            else
            {
                throw new FormatException("Value '" + s + "' is not a valid floating-point number.");
            }
        }

        public string ConvertToString(uint value, object configObject)
        {
            int n = (int)(value >> 6);
            // Bit 10 of the shifted value is the exponent's sign bit; setting every bit from 11
            // upward restores a negative exponent before the arithmetic shift below.
            if ((n & TestLib.Powers[10]) > 0)
            {
                // Sign extend
                n |= unchecked((int)~((uint)TestLib.Powers[11] - 1));
            }
            int integerPart = n >> 6;
            double fractionalPart = (n & 0x3f) / 64.0;
            double linear = Math.Pow(2.0, (double)integerPart) * (1.0 + fractionalPart);
            double gain = 20.0 * Math.Log10(linear);
            // G5 keeps five significant digits, so text written back may differ slightly from the
            // original input.
            return string.Format("{0:G5}", gain);
        }

        /// <summary>
        /// Nothing needed here.
        /// </summary>
        /// <param name="config"></param>
        /// <returns>'null'</returns>
        public object GetConfigurationObject(XmlElement[] config)
        {
            return null;
        }

        #endregion
    }
}
