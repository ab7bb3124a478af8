// Stand-in for IKVM's runtime (IKVM.Attributes, IKVM.Runtime, ikvm.runtime) as the decompiled code names it; only the members this project calls.
namespace IKVM.Attributes
{
    // Metadata left by the Java compiler; nothing reads it.
    public sealed class LineNumberTableAttribute : global::System.Attribute { public LineNumberTableAttribute(byte[] table) { } public LineNumberTableAttribute(ushort line) { } }
    public sealed class ThrowsAttribute : global::System.Attribute { public ThrowsAttribute(params string[] classes) { } }
    public sealed class SignatureAttribute : global::System.Attribute { public SignatureAttribute(string signature) { } }
    public sealed class ModifiersAttribute : global::System.Attribute { public ModifiersAttribute(Modifiers m) { } }
    [global::System.Flags] public enum Modifiers : ushort { Public = 0x0001, Final = 0x0010 }
}

namespace IKVM.Runtime
{
    public static class ByteCodeHelper
    {
        public enum MapFlags { None = 0 }
        // Java's double to int/long cast: NaN is 0, out-of-range values saturate.
        public static int d2i(double d) => double.IsNaN(d) ? 0 : d >= int.MaxValue ? int.MaxValue : d <= int.MinValue ? int.MinValue : (int)d;
        public static long d2l(double d) => double.IsNaN(d) ? 0 : d >= long.MaxValue ? long.MaxValue : d <= long.MinValue ? long.MinValue : (long)d;
        // The Java view of a caught exception when it is a T; null otherwise (the caller rethrows).
        public static T MapException<T>(global::System.Exception x, MapFlags f) where T : global::System.Exception => java.lang.Jx.Map(x) as T;
    }
}

namespace ikvm.runtime
{
    public static class Util { public static global::System.Exception mapException(global::System.Exception x) => java.lang.Jx.Map(x) ?? x; }
}
