/*
 * IDispatch COM interface for a location: identity, address and bus, access mode, raw and
 * converted values, default value, bit range, selection values and nested fields. Apart from the
 * two values, Selected is the only settable member.
 */
using System;
using System.Runtime.InteropServices;

namespace ZalteVan.COMMIFNet.TestLibrary
{
    [ComVisibleAttribute(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("978B175E-4F71-4940-B8C5-3957A34586F9")]
    public interface ILocation
    {
        string Name { get; }
        string ShortName { get; }
        string Description { get; }
        int Address { get; }
        Bus Bus { get; }
        AccessMode AccessMode { get; }
        int Value { get; set; }
        Boolean Selected { get; set; }
        DataType Type { get; }
        string ConvertedValue { get; set; }
        int DefaultValue { get; }
        int FromBit { get; }
        int ToBit { get; }
        SelectionValue[] SelectionValues { get; }
        IFieldCollection Fields { get; }
    }
}
