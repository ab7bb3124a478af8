using System;
using System.IO;

namespace System.IO
{
    /// <summary>
    /// BinaryWriter whose integer writes reverse the bytes when isLittleEndian is true, the mirror of
    /// BinaryReaderEx: on a little-endian machine the most significant byte goes first.
    /// </summary>
    public class BinaryWriterEx : BinaryWriter
    {
        public BinaryWriterEx(Stream output) : base(output)
        {

        }
        /// <summary>
        /// Defaults to true, as BinaryReaderEx does.
        /// </summary>
        private bool isLittleEndian = true;
        public void setEndian(bool isLittleEndianMotorolaFormat)
        {
            this.isLittleEndian = isLittleEndianMotorolaFormat;
        }

        private void put(byte[] buffer)
        {
            if (isLittleEndian)
            {
                Array.Reverse(buffer);
            }
            base.Write(buffer);
        }

        public override void Write(Int16 value) { put(BitConverter.GetBytes(value)); }
        public override void Write(Int32 value) { put(BitConverter.GetBytes(value)); }
        public override void Write(UInt16 value) { put(BitConverter.GetBytes(value)); }
        public override void Write(UInt32 value) { put(BitConverter.GetBytes(value)); }
    }
}
