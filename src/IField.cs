/*
 * IDispatch COM interface for a field: name, description, access mode, data type, a raw Value and
 * a ConvertedValue string, a default value, a FromBit to ToBit range, and selection values.
 */
using System;
using System.Runtime.InteropServices;

namespace ZalteVan.COMMIFNet.TestLibrary
{
    [ComVisibleAttribute(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("65663510-1F08-4909-B30D-944E60F43CBA")]
    public interface IField
    {
        string Name { get; }
        string Description { get; }
        AccessMode AccessMode { get; }
        DataType Type { get; }
        int Value { get; set; }
        string ConvertedValue { get; set; }
        int DefaultValue { get; }
        int FromBit { get; }
        int ToBit { get; }
        SelectionValue[] SelectionValues { get; }
        
    }
}
