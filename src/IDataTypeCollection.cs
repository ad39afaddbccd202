/*
 * Read-only IDispatch collection of DataType objects with an object-typed indexer, a string
 * ContainsKey test, Contains and IndexOf, and an enumerator published as NewEnum by DispId -4.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ZalteVan.COMMIFNet.TestLibrary
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("8E448700-3816-4b5e-8AD8-C6D283B7B53C")]
    public interface IDataTypeCollection
    {
        int Count { get; }
        DataType this[object index] { get; }
        bool Contains(DataType value);
        bool ContainsKey(string key);
        int IndexOf(DataType value);

        [DispId(-4)]
        System.Collections.IEnumerator GetEnumerator();
    }
}
