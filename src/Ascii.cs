using System;
using System.Text;
using System.Xml;

namespace ZalteVan.COMMIFNet.TestLibrary
{
    /// <summary>
    /// A Character Type
    /// </summary>
    class Ascii
    {
        #region Interface methods


        /// <summary>
        /// Converts a string into a uint according to this type
        /// </summary>
        /// <param name="s">String to convert</param>
        /// <param name="configObject">Optional configuration object which will be ignored</param>
        /// <returns>Converted uint</returns>
        public uint ConvertToUInt(string s, object configObject)
        {
            // An empty string maps to 0, matching ConvertToString, which maps 0 to an empty
            // string.
            if (s.Length == 0)
            {
                return 0;
            }
            else if (s.Length == 1)
            {
                // Characters outside ASCII are encoded by Encoding.ASCII, which replaces them with
                // '?'.
                return Encoding.ASCII.GetBytes(s)[0];
            }
            else
                throw new FormatException("Value '" + s + "' must be a single character.");
        }


        /// <summary>
        /// Converts a uint into a string according to this type
        /// </summary>
        /// <param name="value">uint to convert</param>
        /// <param name="configObject">Optional configuration object which will be ignored</param>
        /// <returns>Converted value</returns>
        public string ConvertToString(uint value, object configObject)
        {
            // Zero round-trips as an empty string rather than a NUL character.
            if (value == 0)
            {
                return "";
            }
            else if (value <= 255)
            {
                // Values 128 to 255 pass the range check but are not ASCII, so Encoding.ASCII
                // decodes them as '?'.
                return Encoding.ASCII.GetChars(new byte[] { (byte)value })[0].ToString();
            }
            else
                throw new FormatException("Value '" + value.ToString() + "' must be a value between 0 and 255.");
        }


        /// <summary>
        /// Converts an XmlElement array into an instance of this type's configuration object. This type always returns null.
        /// </summary>
        /// <param name="config">XmlElement array</param>
        /// <returns>Null</returns>
        public object GetConfigurationObject(XmlElement[] config)
        {
            return null;
        }

        #endregion
    }
}
