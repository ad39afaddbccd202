/*
 * Read-only IDispatch collection of Field objects with an object-typed indexer, a string
 * ContainsKey test, Contains and IndexOf, and an enumerator published as NewEnum by DispId -4.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ZalteVan.COMMIFNet.TestLibrary
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("D2568815-96B5-48ca-89F8-3D67E32F1D3C")]
    public interface IFieldCollection
    {
        int Count { get; }
        Field this[object index] { get; }
        bool Contains(Field value);
        bool ContainsKey(string key);
        int IndexOf(Field value);

        [DispId(-4)]
        System.Collections.IEnumerator GetEnumerator();
    }
}
