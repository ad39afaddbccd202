/*
 * Read-only IDispatch collection of Location objects with an object-typed indexer, a string
 * ContainsKey test, Contains and IndexOf, and an enumerator published as NewEnum by DispId -4.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ZalteVan.COMMIFNet.TestLibrary
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("5DEB125C-4AED-481c-9CC3-4BCFFFA37D36")]
    public interface ILocationCollection
    {
        int Count { get; }
        Location this[object index] { get; }
        bool Contains(Location value);
        bool ContainsKey(string key);
        int IndexOf(Location value);

        [DispId(-4)]
        System.Collections.IEnumerator GetEnumerator();
    }
}
