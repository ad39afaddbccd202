/*
 * Converts decimal text to and from fixed-width unsigned integers. GetConfigurationObject builds a
 * QuantizeConfig from XML, and that object must be passed back to both conversion methods.
 * ConvertToUInt multiplies by a scale factor, optionally rounds, and keeps the low Width bits.
 * ConvertToString sign-extends those bits and divides by the same factor, so negative values
 * survive the round trip.
 */
using System;
using System.Xml;

namespace ZalteVan.COMMIFNet.TestLibrary
{
    /// <summary>
    /// This translator is used for converting floating-point values
    /// to and from quantized unsigned integers.
    /// 
    /// 'Adjustment' can smooth out rounding errors introduced by
    /// interating the values of a floating-point number of arbitrary
    /// range by adding a value, such as 0.5, before rounding occurs.
    /// </summary>
    class QuantizedDouble
    {
        #region Private members

        #region Nested Types

        /// <summary>
        /// Holds the parsed settings. A Width of 0 means unset and is rejected by
        /// GetConfigurationObject.
        /// </summary>
        private class QuantizeConfig
        {
            public int Dec { get; set; }
            public int Adj { get; set; }
            public int Width { get; set; }
            public bool Round { get; set; }
            public QuantizeConfig()
            {
                this.Dec = 0;
                this.Adj = 0;
                this.Width = 0;
                this.Round = true;
            }
        };

        #endregion

        #endregion

        #region IXmlValueTranslator Members

        public uint ConvertToUInt(string s, object configObject)
        {
            // A null config and a config of any other type both raise ArgumentNullException.
            if ((null == configObject) || !(configObject is QuantizedDouble.QuantizeConfig))
            {
                throw new ArgumentNullException("configObject");
            }
            QuantizeConfig c = (QuantizeConfig)configObject;
            double base10;
            if (double.TryParse(s, out base10))
            {
                // The scale factor is the TestLib.Powers entry for Dec plus Adj, so Adj changes
                // the multiplier rather than the value being rounded.
                double computed = base10 * (TestLib.Powers[c.Dec] + c.Adj);
                // When Round is false, the int cast below truncates toward zero instead.
                if (c.Round) computed = Math.Round(computed);
                // Masking after the int cast keeps only the low Width bits, so a negative result
                // is stored in two's complement within the field.
                return (uint)((int)computed & (TestLib.Powers[c.Width] - 1));
            }
            else
            {
                throw new FormatException("Value '" + s + "' is not a valid floating-point number.");
            }
        }

        public string ConvertToString(uint value, object configObject)
        {
            if ((null == configObject) || !(configObject is QuantizedDouble.QuantizeConfig))
            {
                throw new ArgumentNullException("configObject");
            }
            QuantizeConfig c = (QuantizeConfig)configObject;
            int rawInt = (int)value;
            // A set top bit of the field marks a negative value. OR-ing the inverted mask fills
            // every higher bit with ones. Width must be at least 1 here.
            if ((rawInt & TestLib.Powers[c.Width - 1]) > 0)
            {
                // Sign extend
                rawInt |= unchecked((int)~((uint)TestLib.Powers[c.Width] - 1));
            }
            return ((double)rawInt/(double)(TestLib.Powers[c.Dec] + c.Adj)).ToString();
        }

        public object GetConfigurationObject(XmlElement[] config)
        {
            QuantizeConfig c = new QuantizeConfig();
            try
            {
                // Only QuantizeParameters elements are read. If several are present, later
                // attributes overwrite earlier ones.
                foreach (XmlElement e in config)
                {
                    if (e.Name == "QuantizeParameters")
                    {
                        foreach (XmlAttribute a in e.Attributes)
                        {
                            // Attribute names match case-insensitively, and unknown attributes are
                            // ignored.
                            switch (a.Name.ToLowerInvariant())
                            {
                                case "dec":
                                    c.Dec = int.Parse(a.Value);
                                    break;
                                case "adj":
                                    c.Adj = int.Parse(a.Value);
                                    break;
                                case "width":
                                    c.Width = int.Parse(a.Value);
                                    break;
                                case "round":
                                    c.Round = bool.Parse(a.Value);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
                // Width stays 0 when no width attribute was given, or when it was explicitly zero.
                if (0 == c.Width) throw new ConfigFileError("Missing QuantizeParameters element");
            }
            catch (Exception x)
            {
                // Every failure, including the missing-width error above, is rethrown as one
                // ConfigFileError that carries the original exception as its inner exception.
                throw new ConfigFileError("Invalid QuantizedDouble parameters.", x);
            }
            return c;
        }

        #endregion
    }
}
