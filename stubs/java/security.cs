// Stand-in for the Java class library (java.security) as IKVM exposes it to C#, over System.Security.Cryptography; only the members this project calls.
namespace java.security
{
    using IO = global::System.IO;

    public class NoSuchAlgorithmException : java.lang.Exception { public NoSuchAlgorithmException(string m) : base(m) { } }

    // MD5 only: the bytes given to update() are digested together by digest(), which then resets.
    public sealed class MessageDigest : java.lang.Object
    {
        readonly IO.MemoryStream buf = new IO.MemoryStream();
        MessageDigest() { }
        public static MessageDigest getInstance(string alg) => string.Equals(alg, "MD5", global::System.StringComparison.OrdinalIgnoreCase)
            ? new MessageDigest() : throw new NoSuchAlgorithmException(alg + " MessageDigest not available");
        public void update(byte[] b) => buf.Write(b, 0, b.Length);
        public void update(byte[] b, int off, int len) => buf.Write(b, off, len);
        public byte[] digest()
        {
            using (var md5 = global::System.Security.Cryptography.MD5.Create()) { byte[] r = md5.ComputeHash(buf.ToArray()); reset(); return r; }
        }
        public void reset() => buf.SetLength(0);
    }
}
