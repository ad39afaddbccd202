/*
 * Read-only IDispatch collection of LocationSet objects with an object-typed indexer, a string
 * ContainsKey test, Contains and IndexOf, and an enumerator published as NewEnum by DispId -4.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ZalteVan.COMMIFNet.TestLibrary
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("B2EF00D3-2D42-4405-86CC-773BA70B5138")]
    public interface ILocationSetCollection
    {
        int Count { get; }
        LocationSet this[object index] { get; }
        bool Contains(LocationSet value);
        bool ContainsKey(string key);
        int IndexOf(LocationSet value);

        [DispId(-4)]
        System.Collections.IEnumerator GetEnumerator();
    }
}
