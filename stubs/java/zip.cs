// Stand-in for the Java class library (java.util.zip) as IKVM exposes it to C#, over System.IO.Compression; only the members this project calls.
namespace java.util.zip
{
    using IO = global::System.IO;
    using global::System.IO.Compression;
    using Jx = java.lang.Jx;

    public class ZipException : java.io.IOException { public ZipException(string m) : base(m) { } }

    public class ZipEntry : java.lang.Object
    {
        readonly string name;
        public ZipEntry(string name) { this.name = name; }
        public string getName() => name;
        public bool isDirectory() => name.EndsWith("/");
        public override string toString() => name;
    }

    // Reads the whole source on the first getNextEntry, then hands out the entries in archive order;
    // read() gives the current entry's bytes and -1 at its end (or when there is no entry).
    public class ZipInputStream : java.io.InputStream
    {
        readonly java.io.InputStream src;
        ZipArchive za;
        int next;
        public ZipInputStream(java.io.InputStream i) { src = i; }
        public ZipEntry getNextEntry() => Jx.IO(() =>
        {
            if (za == null)
            {
                var ms = new IO.MemoryStream();
                var b = new byte[65536];
                for (int n; (n = src.read(b, 0, b.Length)) > 0; ) ms.Write(b, 0, n);
                ms.Position = 0;
                za = new ZipArchive(ms, ZipArchiveMode.Read);
            }
            st?.Dispose(); st = null;
            if (next >= za.Entries.Count) return null;
            var e = za.Entries[next++];
            st = e.Open();
            return new ZipEntry(e.FullName);
        });
        public override void close() => Jx.IO(() => { st?.Dispose(); st = null; za?.Dispose(); src.close(); });
    }

    public class ZipOutputStream : java.io.OutputStream
    {
        readonly ZipArchive za;
        public ZipOutputStream(java.io.OutputStream o) { za = new ZipArchive(new java.io.OutAdapter(o), ZipArchiveMode.Create); }
        public void putNextEntry(ZipEntry e) => Jx.IO(() => { st?.Dispose(); st = za.CreateEntry(e.getName()).Open(); });
        public override void close() => Jx.IO(() => { st?.Dispose(); st = null; za.Dispose(); });
    }
}
