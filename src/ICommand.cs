/*
 * IDispatch COM interface for a command: name, mode, masks, lengths, data as bytes or as an int
 * array, preamble and data field collections, and Reset, Read, Write and Copy operations.
 */
using System;
using System.Runtime.InteropServices;

namespace ZalteVan.COMMIFNet.TestLibrary
{
    [ComVisibleAttribute(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("70F1B94A-B9DB-46b0-834D-AF0464790108")]
    public interface ICommand
    {
        string Name { get; set; }
        string Description { get; set; }
        CommandMode CommandMode { get; set; }
        int Mask { get; }
        int ReadMask { get; }
        int WriteMask { get; }
        int Format { get; }
        int Length { get; set; }
        int Length20 { get; set; }
        int LengthInBits { get; set; }
        int DataFieldLength { get; }
        bool VariableLength { get; }
        int Preamble { get; set; }
        byte[] Data { get; set; }
        /// <summary>
        /// Takes the array by reference, which gives callers that only pass arrays by reference a
        /// way to set Data.
        /// </summary>
        void SetData_VB(ref byte[] data);
        int[] Data20 { get; set; }
        void SetData20_VB(ref int[] data);
        IFieldCollection PreambleFields { get; }
        IFieldCollection DataFields { get; }

        void Reset();
        void Read();
        void Write();
        /// <summary>
        /// Under COM interop an overloaded method is exported with a decorated name, so this
        /// overload appears to COM clients as Write_2.
        /// </summary>
        void Write(bool reInitSDAAfterWrite);
        Command Copy();
    }
}
