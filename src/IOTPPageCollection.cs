/*
 * Editable IDispatch collection of OTPPage objects. Add, Insert, Remove, RemoveAt and Clear change
 * it, while Count, the indexer, Contains and IndexOf read it. DispId -4 publishes the enumerator
 * as NewEnum.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ZalteVan.COMMIFNet.TestLibrary
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("B1CD9837-407C-43bc-BAE1-49C4443EBA2D")]
    public interface IOTPPageCollection
    {
        void Add(OTPPage item);
        void Clear();
        void Insert(int index, OTPPage item);
        bool Remove(OTPPage item);
        void RemoveAt(int index);
        int Count { get; }
        OTPPage this[int index] { get; }
        bool Contains(OTPPage value);
        int IndexOf(OTPPage value);

        [DispId(-4)]
        System.Collections.IEnumerator GetEnumerator();
    }
}
