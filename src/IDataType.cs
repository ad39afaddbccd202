/*
 * IDispatch COM view of a DataType that exposes only its name, class name and assembly name, all
 * read-only.
 */
using System;
using System.Runtime.InteropServices;

namespace ZalteVan.COMMIFNet.TestLibrary
{
    [ComVisibleAttribute(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("5BD30A04-D86F-4524-A87C-7B03366187A8")]
    public interface IDataType
    {
        string Name { get; }
        string ClassName { get; }
        string AssemblyName { get; }
    }
}
