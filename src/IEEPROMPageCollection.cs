/*
 * Editable IDispatch collection of EEPROMPage objects. Add, Insert, Remove, RemoveAt and Clear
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
    [Guid("B8026B02-5760-4a83-BE9C-73E5B8B9F33A")]
    public interface IEEPROMPageCollection
    {
        void Add(EEPROMPage item);
        void Clear();
        void Insert(int index, EEPROMPage item);
        bool Remove(EEPROMPage item);
        void RemoveAt(int index);
        int Count { get; }
        EEPROMPage this[int index] { get; }
        bool Contains(EEPROMPage value);
        int IndexOf(EEPROMPage value);

        [DispId(-4)]
        System.Collections.IEnumerator GetEnumerator();

    }
}
