/*
 * Read-only IDispatch collection of DSPPlatform objects indexed by position, with Count, Contains
 * and IndexOf, and an enumerator published as NewEnum by DispId -4.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ZalteVan.COMMIFNet.TestLibrary
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("5FB4C4D5-C664-469d-AA7F-31B2C15044B0")]
    public interface IDSPPlatformCollection
    {
        int Count { get; }
        DSPPlatform this[int index] { get; }
        bool Contains(DSPPlatform value);
        int IndexOf(DSPPlatform value);

        [DispId(-4)]
        System.Collections.IEnumerator GetEnumerator();
    }
}
