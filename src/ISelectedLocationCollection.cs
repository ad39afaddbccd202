/*
 * Read-only IDispatch collection of Location objects indexed only by position, with no key lookup,
 * and an enumerator published as NewEnum by DispId -4.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ZalteVan.COMMIFNet.TestLibrary
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("2C02FF29-3024-4912-BC6C-8FE1D497A023")]
    public interface ISelectedLocationCollection
    {
        int Count { get; }
        Location this[int index] { get; }
        bool Contains(Location value);
        int IndexOf(Location value);

        [DispId(-4)]
        System.Collections.IEnumerator GetEnumerator();
    }
}
