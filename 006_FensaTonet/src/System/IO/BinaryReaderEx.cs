/*
 * Extends BinaryReader so that its integer reads can swap byte order. Each override reads the raw
 * bytes, reverses them when the flag is set, and converts them with BitConverter, which uses the
 * machine's byte order. The flag starts true, so on a little-endian machine these reads take the
 * most significant byte first unless setEndian(false) is called.
 */
using System;
using System.Text;
using System.IO;

namespace System.IO
{
    public class BinaryReaderEx : BinaryReader
    {
        public BinaryReaderEx(Stream input) : base(input)
        {

        }
        public BinaryReaderEx(Stream input, Encoding encoding) : base(input, encoding)
        {

        }
        private bool isLittleEndian = true; 
        /// <summary>
        /// Takes effect on the next read; reads not overridden here, such as float and double, keep
        /// BinaryReader's own order.
        /// </summary>
        public void setEndian(bool isLittleEndianMotorolaFormat)
        {
            this.isLittleEndian = isLittleEndianMotorolaFormat;
        }

        public override Int16 ReadInt16()
        {
            // Near the end of the stream, ReadBytes returns fewer bytes, and BitConverter then
            // throws ArgumentException rather than EndOfStreamException.
            byte[] buffer =  this.ReadBytes(2);
            if (isLittleEndian)
            {
                Array.Reverse(buffer);
            }
            return BitConverter.ToInt16(buffer, 0);
        }

        public override Int32 ReadInt32()
        {
            byte[] buffer =  this.ReadBytes(4);
            if (isLittleEndian)
            {
                Array.Reverse(buffer);
            }
            return BitConverter.ToInt32(buffer, 0);
        }

        public override Int64 ReadInt64()
        {
            byte[] buffer =  this.ReadBytes(8);
            if (isLittleEndian)
            {
                Array.Reverse(buffer);
            }
            return BitConverter.ToInt64(buffer, 0);
        }

        public override UInt16 ReadUInt16()
        {
            byte[] buffer =  this.ReadBytes(2);
            if (isLittleEndian)
            {
                Array.Reverse(buffer);
            }
            return BitConverter.ToUInt16(buffer, 0);
        }

        public override UInt32 ReadUInt32()
        {
            byte[] buffer =  this.ReadBytes(4);
            if (isLittleEndian)
            {
                Array.Reverse(buffer);
            }
            return BitConverter.ToUInt32(buffer, 0);
        }

        public override UInt64 ReadUInt64()
        {
            byte[] buffer =  this.ReadBytes(8);
            if (isLittleEndian)
            {
                Array.Reverse(buffer);
            }
            return BitConverter.ToUInt64(buffer, 0);
        }
    }
}
