/*
 * Subclasses write their status as DP3 binary records through ToDp3Binary. The height variant
 * falls back to the plain record unless it is overridden. build4 and build2 write unsigned values
 * one byte at a time, highest byte first.
 */
using System;
using System.IO;

namespace TellaVia
{
    /// <summary>
    /// Base of the GPS status tree. Multi-byte values of the DP3 records are written big-endian.
    /// </summary>
    abstract class AutoStatus
    {
        public bool heightEnable = false;

        public abstract override string ToString();

        public abstract void ToDp3Binary(BinaryWriter bw);

        /// <summary>
        /// Without an override, the height record holds the same bytes as the plain one.
        /// </summary>
        public virtual void ToDp3BinaryHeight(BinaryWriter bw)
        {
            ToDp3Binary(bw);
        }

        protected static void build4(BinaryWriter bw, uint data)
        {
            // 0x12345678 is written as 12, 34, 56, 78, whereas BinaryWriter.Write(uint) would
            // write these bytes in little-endian order.
            bw.Write((byte)((data >> 24) & 0xff));
            bw.Write((byte)((data >> 16) & 0xff));
            bw.Write((byte)((data >> 8) & 0xff));
            bw.Write((byte)(data & 0xff));
        }

        protected static void build2(BinaryWriter bw, ushort data)
        {
            bw.Write((byte)((data >> 8) & 0xff));
            bw.Write((byte)(data & 0xff));
        }
    }
}
