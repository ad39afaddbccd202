/*
 * Read-only IDispatch collection of Command objects. The indexer takes an object index, and
 * ContainsKey tests a string key. DispId -4 publishes the enumerator as NewEnum.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ZalteVan.COMMIFNet.TestLibrary
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("022D1061-9EFC-48b9-A6AF-8C4764328881")]
    public interface ICommandCollection
    {
        int Count { get; }
        Command this[object index] { get; }
        bool Contains(Command value);
        bool ContainsKey(string key);
        int IndexOf(Command value);

        [DispId(-4)]
        System.Collections.IEnumerator GetEnumerator();

    }
}
