/*
 * Holds one named choice with a data string, a uint value and a description. Only internal code
 * creates one.
 */
using System;
using System.Runtime.InteropServices;

namespace ZalteVan.COMMIFNet.TestLibrary
{
    [Guid("9CE7A9C4-C4DB-4268-AC87-DDEAF8089058"), ComVisibleAttribute(true), ClassInterface(ClassInterfaceType.None)]
    public class SelectionValue : ISelectionValue
    {
        public string Name { get; set; }
        public string Data { get; set; }
        public UInt32 Value { get; set; }
        /// <summary>
        /// COM sees Value as int, so values from 0x80000000 upward read back negative, and writing
        /// a negative int stores its wrapped uint, such as -1 as 0xFFFFFFFF.
        /// </summary>
        int ISelectionValue.Value
        {
            get { return (int)Value; }
            set { Value = (uint)value; }
        }
        public string Description { get; set; }

        internal SelectionValue(string name, string data, UInt32 value, string description)
        {
            this.Name = name;
            this.Data = data;
            this.Value = value;
            this.Description = description;
        }
    }
}
