/*
 * Read-only IDispatch collection of Application objects with a count, a position indexer, Contains
 * and IndexOf. DispId -4 publishes GetEnumerator as the COM NewEnum member, so For Each loops
 * work.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ZalteVan.COMMIFNet.TestLibrary
{
    [ComVisibleAttribute(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("8278B42A-41B1-45e9-A09F-D0E54407C8FB")]
    public interface IApplicationCollection
    {
        int Count { get; }
        Application this[int index] { get; }
        bool Contains(Application value);
        int IndexOf(Application value);

        [DispId(-4)]
        System.Collections.IEnumerator GetEnumerator();
    }
}
