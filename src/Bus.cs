/*
 * COM-visible enumeration of two buses, with X as zero and Y as one.
 */
using System.Runtime.InteropServices;

namespace ZalteVan.COMMIFNet.TestLibrary
{
    [ComVisibleAttribute(true)]
    public enum Bus
    {
        X,
        Y,
    }
}
