/*
 * IDispatch COM interface for one selectable choice, with a settable name, data string, integer
 * value and description.
 */
using System;
using System.Runtime.InteropServices;

namespace ZalteVan.COMMIFNet.TestLibrary
{
    [ComVisibleAttribute(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("EFAED4E0-4640-479f-B3EA-9FE54C905EFC")]
    public interface ISelectionValue
    {
        String Name { get; set; }
        String Data { get; set; }
        int Value { get; set; }
        String Description { get; set; }
    }
}
