// Stand-in for the Java class library (java.io) as IKVM exposes it to C#; only the members this project calls.
namespace java.io
{
    using S = global::System;
    using IO = global::System.IO;
    using Jx = java.lang.Jx;

    public class IOException : java.lang.Exception { public IOException() { } public IOException(string m) : base(m) { } }
    public class FileNotFoundException : IOException { public FileNotFoundException() { } public FileNotFoundException(string m) : base(m) { } }
    public class EOFException : IOException { public EOFException() { } public EOFException(string m) : base(m) { } }
    public class UnsupportedEncodingException : IOException { public UnsupportedEncodingException() { } public UnsupportedEncodingException(string m) : base(m) { } }

    // A path as given; both '/' and '\' separate names (MONO_IOMAP=all lets System.IO take the backslashes).
    public class File : java.lang.Object
    {
        internal readonly string p;
        public File(string path) { p = path ?? throw new java.lang.NullPointerException(null); }
        public bool exists() => IO.File.Exists(p) || IO.Directory.Exists(p);
        public bool isDirectory() => IO.Directory.Exists(p);
        public bool delete()
        {
            try
            {
                if (IO.File.Exists(p)) IO.File.Delete(p);
                else if (IO.Directory.Exists(p)) IO.Directory.Delete(p);
                else return false;
                return true;
            }
            catch (S.Exception) { return false; }
        }
        public bool mkdirs()
        {
            if (exists()) return false;
            try { IO.Directory.CreateDirectory(p); return true; } catch (S.Exception) { return false; }
        }
        public bool renameTo(File f)
        {
            try
            {
                if (IO.Directory.Exists(p)) IO.Directory.Move(p, f.p); else IO.File.Move(p, f.p);
                return true;
            }
            catch (S.Exception) { return false; }
        }
        public string getName() => p.Substring(p.LastIndexOfAny(new[] { '/', '\\' }) + 1);
        public string getAbsolutePath() => IO.Path.IsPathRooted(p) ? p : IO.Path.Combine(S.Environment.CurrentDirectory, p);
        public File getAbsoluteFile() => new File(getAbsolutePath());
        public string getParent()
        {
            int i = p.LastIndexOfAny(new[] { '/', '\\' });
            // Trailing separators are kept, so "a/b/" gives "a/b" as its parent, while Java, which
            // drops them when the File is made, gives "a".
            return i < 0 ? null : i == 0 ? p.Substring(0, 1) : p.Substring(0, i);
        }
        public File getParentFile() => getParent() is string s ? new File(s) : null;
        public override string toString() => p;
    }

    public abstract class InputStream : java.lang.Object
    {
        internal IO.Stream st;                             // the source, when a System.IO stream backs this one
        public virtual int read() => Jx.IO(() => st == null ? -1 : st.ReadByte());
        public virtual int read(byte[] b) => read(b, 0, b.Length);
        public virtual int read(byte[] b, int off, int len) => Jx.IO(() =>
        {
            if (len == 0) return 0;
            int n = st == null ? 0 : st.Read(b, off, len);
            return n > 0 ? n : -1;
        });
        public virtual long skip(long n)
        {
            long k = 0;
            var b = new byte[4096];
            for (int r; k < n && (r = read(b, 0, (int)S.Math.Min(b.Length, n - k))) > 0; ) k += r;
            return k;
        }
        public virtual void close() => Jx.IO(() => st?.Dispose());
    }

    public abstract class OutputStream : java.lang.Object
    {
        internal IO.Stream st;                             // the sink, when a System.IO stream backs this one
        public virtual void write(int b) => Jx.IO(() => st.WriteByte((byte)b));
        public virtual void write(byte[] b) => write(b, 0, b.Length);
        public virtual void write(byte[] b, int off, int len) => Jx.IO(() => st.Write(b, off, len));
        public virtual void flush() => Jx.IO(() => st?.Flush());
        public virtual void close() => Jx.IO(() => st?.Dispose());
    }

    public class FilterOutputStream : OutputStream
    {
        protected OutputStream @out;
        public FilterOutputStream(OutputStream o) { @out = o; }
        public override void write(int b) => @out.write(b);
        public override void write(byte[] b, int off, int len) => @out.write(b, off, len);
        public override void flush() => @out.flush();
        public override void close() { flush(); @out.close(); }
    }

    public class FileInputStream : InputStream
    {
        public FileInputStream(string p) { st = Jx.Open(p, IO.FileMode.Open, IO.FileAccess.Read); }
        public FileInputStream(File f) : this(f.p) { }
        public java.nio.channels.FileChannel getChannel() => new java.nio.channels.FileChannel(st);
    }

    public class FileOutputStream : OutputStream
    {
        public FileOutputStream(string p) : this(p, false) { }
        public FileOutputStream(string p, bool append) { st = Jx.Open(p, append ? IO.FileMode.Append : IO.FileMode.Create, IO.FileAccess.Write); }
        public FileOutputStream(File f) : this(f.p, false) { }
        public FileOutputStream(File f, bool append) : this(f.p, append) { }
        public java.nio.channels.FileChannel getChannel() => new java.nio.channels.FileChannel(st);
    }

    public class BufferedInputStream : InputStream
    {
        readonly InputStream i;
        /// <summary>
        /// Nothing is buffered: every call goes straight to the wrapped stream, unlike Java's
        /// BufferedInputStream, which reads ahead into its own buffer and supports mark and reset.
        /// </summary>
        public BufferedInputStream(InputStream i) { this.i = i; }
        public override int read() => i.read();
        public override int read(byte[] b, int off, int len) => i.read(b, off, len);
        public override long skip(long n) => i.skip(n);
        public override void close() => i.close();
    }

    public class DataOutputStream : FilterOutputStream
    {
        public DataOutputStream(OutputStream o) : base(o) { }
        public void writeInt(int v) => write(new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }, 0, 4);
    }

    public class ByteArrayOutputStream : OutputStream
    {
        public ByteArrayOutputStream() { st = new IO.MemoryStream(); }
        public byte[] toByteArray() => ((IO.MemoryStream)st).ToArray();
        public override void close() { }                   // as in Java, closing has no effect
    }

    // System.out: the console as it is at each call.
    public class PrintStream : FilterOutputStream
    {
        /// <summary>
        /// With a null underlying stream, the inherited write, flush and close throw
        /// NullReferenceException, whereas Java's System.out writes, flushes and closes standard
        /// output; only print and println reach the console here.
        /// </summary>
        internal PrintStream() : base(null) { }
        IO.TextWriter W => S.Console.Out;
        public void print(string s) => W.Write(s ?? "null");
        public void println() => W.WriteLine();
        public void println(string s) => W.WriteLine(s ?? "null");
        public void println(object o) => W.WriteLine(Jx.Str(o));
    }

    public class RandomAccessFile : java.lang.Object
    {
        readonly IO.FileStream f;
        public RandomAccessFile(string p, string mode)
        {
            // Any mode containing 'w' opens for reading and writing and any other opens read-only;
            // Java accepts only "r", "rw", "rws" and "rwd" and throws IllegalArgumentException for
            // the rest.
            bool w = mode.Contains("w");
            f = Jx.Open(p, w ? IO.FileMode.OpenOrCreate : IO.FileMode.Open, w ? IO.FileAccess.ReadWrite : IO.FileAccess.Read);
        }
        public RandomAccessFile(File fl, string mode) : this(fl.p, mode) { }
        public void close() => Jx.IO(() => f.Dispose());
        public long getFilePointer() => Jx.IO(() => f.Position);
        public long length() => Jx.IO(() => f.Length);
        public void seek(long pos) => Jx.IO(() => { if (pos < 0) throw new IOException("Negative seek offset"); f.Position = pos; });
        public int read() => Jx.IO(() => f.ReadByte());
        public int read(byte[] b, int off, int len) => Jx.IO(() => { if (len == 0) return 0; int n = f.Read(b, off, len); return n > 0 ? n : -1; });
        long BE(int n) => Jx.IO(() =>
        {
            long v = 0;
            for (int i = 0; i < n; i++) { int c = f.ReadByte(); if (c < 0) throw new EOFException(); v = v << 8 | (uint)c; }
            return v;
        });
        public byte readByte() => (byte)BE(1);
        public short readShort() => (short)BE(2);
        public int readInt() => (int)BE(4);
        public long readLong() => BE(8);
        public string readLine() => Jx.IO(() =>
        {
            var sb = new S.Text.StringBuilder();
            int c;
            while ((c = f.ReadByte()) >= 0)
            {
                if (c == '\n') return sb.ToString();
                if (c == '\r') { if (f.ReadByte() is int d && d >= 0 && d != '\n') f.Position--; return sb.ToString(); }
                sb.Append((char)c);
            }
            return sb.Length == 0 ? null : sb.ToString();
        });
        public void write(byte[] b) => write(b, 0, b.Length);
        public void write(byte[] b, int off, int len) => Jx.IO(() => f.Write(b, off, len));
    }

    public abstract class Reader : java.lang.Object
    {
        internal IO.TextReader tr;
        public virtual void close() => Jx.IO(() => tr.Dispose());
    }
    public abstract class Writer : java.lang.Object
    {
        internal IO.TextWriter tw;
        public virtual void write(string s) => Jx.IO(() => tw.Write(s));
        public virtual void flush() => Jx.IO(() => tw.Flush());
        public virtual void close() => Jx.IO(() => tw.Dispose());
    }
    public class InputStreamReader : Reader { public InputStreamReader(InputStream i) { tr = new IO.StreamReader(new InAdapter(i), Jx.UTF8, false); } }
    public class FileReader : InputStreamReader { public FileReader(File f) : base(new FileInputStream(f)) { } }
    public class BufferedReader : Reader
    {
        public BufferedReader(Reader r) { tr = r.tr; }
        public string readLine() => Jx.IO(() => tr.ReadLine());
    }
    public class OutputStreamWriter : Writer
    {
        public OutputStreamWriter(OutputStream o, string charset) { tw = new IO.StreamWriter(new OutAdapter(o), Charset(charset)); }
        static S.Text.Encoding Charset(string n)
        {
            // A null name gives UTF-8 without a byte order mark (FileWriter passes null), whereas
            // Java's OutputStreamWriter throws NullPointerException for a null charset name.
            if (n == null || n.Replace("-", "").Equals("UTF8", S.StringComparison.OrdinalIgnoreCase)) return Jx.UTF8;
            try { return S.Text.Encoding.GetEncoding(n); } catch (S.ArgumentException) { throw new UnsupportedEncodingException(n); }
        }
    }
    public class FileWriter : OutputStreamWriter
    {
        public FileWriter(string p) : base(new FileOutputStream(p), null) { }
        public FileWriter(File f) : base(new FileOutputStream(f), null) { }
        public FileWriter(File f, bool append) : base(new FileOutputStream(f, append), null) { }
    }
    public class PrintWriter : Writer
    {
        public PrintWriter(OutputStream o) { tw = new IO.StreamWriter(new OutAdapter(o), Jx.UTF8); }
        /// <summary>
        /// Write failures can surface as java.io.IOException through Jx.IO, whereas Java's
        /// PrintWriter never throws them and records them for checkError instead.
        /// </summary>
        public void println(string s) => Jx.IO(() => tw.WriteLine(s ?? "null"));
    }

    // System.IO views of java streams, for the readers, writers and zip streams.
    internal sealed class InAdapter : IO.Stream
    {
        readonly InputStream i;
        internal InAdapter(InputStream i) { this.i = i; }
        public override int Read(byte[] b, int off, int n) => S.Math.Max(0, i.read(b, off, n));
        protected override void Dispose(bool d) { if (d) i.close(); }
        public override bool CanRead => true; public override bool CanSeek => false; public override bool CanWrite => false;
        public override long Length => throw new S.NotSupportedException();
        public override long Position { get => throw new S.NotSupportedException(); set => throw new S.NotSupportedException(); }
        public override void Flush() { }
        public override long Seek(long o, IO.SeekOrigin s) => throw new S.NotSupportedException();
        public override void SetLength(long v) => throw new S.NotSupportedException();
        public override void Write(byte[] b, int off, int n) => throw new S.NotSupportedException();
    }
    internal sealed class OutAdapter : IO.Stream
    {
        readonly OutputStream o;
        long pos;
        internal OutAdapter(OutputStream o) { this.o = o; }
        public override void Write(byte[] b, int off, int n) { o.write(b, off, n); pos += n; }
        public override void Flush() => o.flush();
        protected override void Dispose(bool d) { if (d) o.close(); }
        public override bool CanRead => false; public override bool CanSeek => false; public override bool CanWrite => true;
        public override long Length => throw new S.NotSupportedException();
        public override long Position { get => pos; set => throw new S.NotSupportedException(); }
        public override int Read(byte[] b, int off, int n) => throw new S.NotSupportedException();
        public override long Seek(long o, IO.SeekOrigin s) => throw new S.NotSupportedException();
        public override void SetLength(long v) => throw new S.NotSupportedException();
    }
}
