/*
 * IDispatch COM interface for firmware updating. It holds a TestLib to work through and can list
 * compatible updates, pick the newest from such a list, and apply a chosen update.
 */
using System;
using System.Runtime.InteropServices;

namespace ZalteVan.COMMIFNet.TestLibrary
{
    [ComVisibleAttribute(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("B8190507-5750-4b1c-81ED-8EB2966C5935")]
    public interface IFirmwareUpdater
    {
        TestLib TestLib
        {
            get;
            set;
        }

        UpdateInfoCollection GetCompatibleUpdates();

        IUpdateInfo FindNewestUpdate(UpdateInfoCollection compatibleUpdates);

        void UpdateFirmware(IUpdateInfo version);
    }
}
