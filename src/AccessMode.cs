/*
 * COM-visible enumeration of access modes, numbered from zero in declared order.
 */
using System.Runtime.InteropServices;

namespace ZalteVan.COMMIFNet.TestLibrary
{
    [ComVisibleAttribute(true)]
    public enum AccessMode
    {
        ReadWrite,
        ReadOnly,
        WriteOnly,
        Reserved,
        Mixed,
    }
}
