using System;
using System.Runtime.CompilerServices;
using java.io;
using java.util;
using IKVM.Attributes;

namespace jp.mivalia.qualator.gpsutils
{
    public abstract class AutoStatus : java.lang.Object
    {
        public abstract new String ToString();

        public abstract void ToDp3Binary(DataOutputStream dos);

        internal AutoStatus()
        {
        }

        /// <summary>
        /// Writes all 64 bits big-endian, one masked and shifted byte at a time, so
        /// 0x0102030405060708 comes out as 01 02 03 04 05 06 07 08.
        /// </summary>
        protected internal static void build8(DataOutputStream dos, long data)
        {
            try
            {
                byte tmp;
                // The mask literal is a ulong, so the cast to long needs unchecked. The right
                // shift sign-extends a negative value, but the byte cast keeps only the low 8
                // bits, so the top byte still comes out correctly.
                tmp = (byte)((data & unchecked((long)0xff00000000000000L)) >> 56);
                dos.write(tmp);
                tmp = (byte)((data & (0x00ff000000000000L)) >> 48);
                dos.write(tmp);
                tmp = (byte)((data & (0x0000ff0000000000L)) >> 40);
                dos.write(tmp);
                tmp = (byte)((data & (0x000000ff00000000L)) >> 32);
                dos.write(tmp);
                tmp = (byte)((data & (0x00000000ff000000L)) >> 24);
                dos.write(tmp);
                tmp = (byte)((data & (0x0000000000ff0000L)) >> 16);
                dos.write(tmp);
                tmp = (byte)((data & (0x000000000000ff00L)) >> 8);
                dos.write(tmp);
                tmp = (byte)(data & (0xff));
                dos.write(tmp);
            }
            catch (IOException e)
            {
                e.printStackTrace();
            }
        }

        protected internal static void build4(DataOutputStream dos, int data)
        {
            try
            {
                byte tmp;
                // 0xff000000 is a uint literal, so the AND is done in long and the top byte is
                // shifted down without sign extension.
                tmp = (byte)((data & 0xff000000) >> 24);
                dos.write(tmp);
                tmp = (byte)((data & 0x00ff0000) >> 16);
                dos.write(tmp);
                tmp = (byte)((data & 0x0000ff00) >> 8);
                dos.write(tmp);
                tmp = (byte)(data & (0xff));
                dos.write(tmp);
            }
            catch (IOException e)
            {
                e.printStackTrace();
            }
        }

        protected internal static void build2(DataOutputStream dos, short data)
        {
            // Widening the short sign-extends it. The 0xff00 and 0xff masks still take only its
            // two bytes, so -2 (0xFFFE) is written as FF FE.
            int s = data;
            try
            {
                byte tmp;
                tmp = (byte)((s & 0xff00) >> 8);
                dos.write(tmp);
                tmp = (byte)(s & 0xff);
                dos.write(tmp);
            }
            catch (IOException e)
            {
                e.printStackTrace();
            }
        }
    }
}
