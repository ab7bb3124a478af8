// Stand-in for the Java class library (java.nio, java.nio.channels) as IKVM exposes it to C#; only the members this project calls.
namespace java.nio
{
    public class BufferUnderflowException : java.lang.RuntimeException { }
    public class BufferOverflowException : java.lang.RuntimeException { }

    public abstract class Buffer : java.lang.Object
    {
        internal int pos, lim, cap;
        public Buffer clear() { pos = 0; lim = cap; return this; }
        public Buffer rewind() { pos = 0; return this; }
    }

    // A heap buffer: zero-filled, big-endian until order() says otherwise, relative get/put at the position.
    public sealed class ByteBuffer : Buffer
    {
        readonly byte[] a;
        bool be = true;
        ByteBuffer(int n) { a = new byte[n]; lim = cap = n; }
        public static ByteBuffer allocate(int n) => n >= 0 ? new ByteBuffer(n) : throw new java.lang.IllegalArgumentException("capacity < 0: (" + n + ")");
        public byte[] array() => a;
        public ByteBuffer order(ByteOrder o) { be = o == ByteOrder.BIG_ENDIAN; return this; }
        public new ByteBuffer clear() { base.clear(); return this; }
        public new ByteBuffer rewind() { base.rewind(); return this; }

        int Take(int n, bool put)
        {
            if (lim - pos < n) throw put ? (java.lang.RuntimeException)new BufferOverflowException() : new BufferUnderflowException();
            pos += n; return pos - n;
        }
        long Get(int p, int n) { long v = 0; for (int i = 0; i < n; i++) v = v << 8 | a[p + (be ? i : n - 1 - i)]; return v; }
        ByteBuffer Put(int n, long v) { int p = Take(n, true); for (int i = 0; i < n; i++) a[p + (be ? n - 1 - i : i)] = (byte)(v >> 8 * i); return this; }

        public byte get() => a[Take(1, false)];
        public short getShort() => (short)Get(Take(2, false), 2);
        public int getInt() => (int)Get(Take(4, false), 4);
        public int getInt(int idx) => idx >= 0 && idx <= lim - 4 ? (int)Get(idx, 4) : throw new java.lang.IndexOutOfBoundsException();
        public long getLong() => Get(Take(8, false), 8);
        public ByteBuffer put(byte b) => Put(1, b);
        public ByteBuffer put(byte[] b) { global::System.Array.Copy(b, 0, a, Take(b.Length, true), b.Length); return this; }
        public ByteBuffer putShort(short v) => Put(2, v);
        public ByteBuffer putInt(int v) => Put(4, v);
        public ByteBuffer putLong(long v) => Put(8, v);
    }

    public sealed class ByteOrder : java.lang.Object
    {
        readonly string n;
        ByteOrder(string n) { this.n = n; }
        public static readonly ByteOrder BIG_ENDIAN = new ByteOrder("BIG_ENDIAN"), LITTLE_ENDIAN = new ByteOrder("LITTLE_ENDIAN");
        public override string toString() => n;
    }
}

namespace java.nio.channels
{
    using IO = global::System.IO;
    using Jx = java.lang.Jx;

    public sealed class FileChannel : java.lang.Object
    {
        readonly IO.Stream s;
        internal FileChannel(IO.Stream s) { this.s = s; }
        public long size() => Jx.IO(() => s.Length);
        /// <summary>
        /// A negative count returns 0 here, where Java throws IllegalArgumentException.
        /// </summary>
        public long transferTo(long pos, long count, FileChannel target) => Jx.IO(() =>
        {
            long n = 0, at = s.Position;
            var b = new byte[65536];
            s.Position = pos;
            for (int r; n < count && (r = s.Read(b, 0, (int)global::System.Math.Min(b.Length, count - n))) > 0; n += r) target.s.Write(b, 0, r);
            s.Position = at;
            return n;
        });
        public void close() => Jx.IO(() => s.Dispose());
    }
}
