/*
 * IDispatch-only COM interface for an application entry, with a read-only name, description,
 * platform, firmware id and interface version, plus ToString and Load.
 */
using System;
using System.Runtime.InteropServices;

namespace ZalteVan.COMMIFNet.TestLibrary
{
    [ComVisibleAttribute(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("58B54440-884C-4a5e-8FC3-E0BA2EBC00E1")]
    public interface IApplication
    {
        String Name { get; }
        String Description { get; }
        String Platform { get; }
        string FirmwareId { get; }
        int SWInterfaceVersion { get; }

        string ToString();
        void Load();
    }
}
