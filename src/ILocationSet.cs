/*
 * IDispatch COM interface for a named group of locations, giving the set name, its location
 * collection and an associated Memory.
 */
using System;
using System.Runtime.InteropServices;

namespace ZalteVan.COMMIFNet.TestLibrary
{
    [ComVisibleAttribute(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("75827B42-DFD3-4089-AB98-2986CA34293A")]
    public interface ILocationSet
    {
        String Name { get; }
        ILocationCollection Locations { get; }
        Memory Memory { get; }
    }
}
