/*
 * COM-visible enumeration of command modes, numbered from zero in declared order.
 */
using System.Runtime.InteropServices;

namespace ZalteVan.COMMIFNet.TestLibrary
{
    [ComVisibleAttribute(true)]
    public enum CommandMode
    {
        ReadWrite,
        ReadOnly,
        WriteOnly,
        Run,
        Other
    }
}
