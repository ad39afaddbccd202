/*
 * Editable IDispatch collection of MemoryBlock objects. Add, Insert, Remove, RemoveAt and Clear
 * change it, while Count, the indexer, Contains and IndexOf read it. DispId -4 publishes
 * GetEnumerator as NewEnum for For Each loops.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ZalteVan.COMMIFNet.TestLibrary
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("70C3837D-AE9D-4d51-B492-DDF3068E9AA3")]
    public interface IMemoryBlockCollection
    {
        void Add(MemoryBlock item);
        void Clear();
        void Insert(int index, MemoryBlock item);
        bool Remove(MemoryBlock item);
        void RemoveAt(int index);
        int Count { get; }
        MemoryBlock this[int index] { get; }
        bool Contains(MemoryBlock value);
        int IndexOf(MemoryBlock value);

        [DispId(-4)]
        System.Collections.IEnumerator GetEnumerator();
    }
}
