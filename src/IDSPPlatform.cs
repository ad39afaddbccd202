/*
 * IDispatch COM interface for a DSP platform, with a read-only name, description, IC code and
 * flipped IC code, plus ToString and Load.
 */
using System;
using System.Runtime.InteropServices;

namespace ZalteVan.COMMIFNet.TestLibrary
{
    [ComVisibleAttribute(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("AB3EF3BF-E680-4619-909E-BB5ECF0EFA71")]
    public interface IDSPPlatform
    {
        string Name { get; }
        string Description { get; }
        int ICCode { get; }
        int FlippedICCode { get; }

        string ToString();
        void Load();
    }
}
