// Stand-in for the Java class library (java.lang) as IKVM exposes it to C#; only the members this project calls.
namespace java.lang
{
    using S = global::System;
    using SIO = global::System.IO;
    using Rx = global::System.Text.RegularExpressions.Regex;

    public class Object
    {
        public virtual string toString() => GetType().FullName + "@" + ((uint)GetHashCode()).ToString("x");
        public override string ToString() => toString();
    }

    public sealed class String
    {
        String() { }
        public static string format(string fmt, params object[] args) => Jx.Format(fmt, args ?? new object[0]);
        public static string valueOf(object o) => Jx.Str(o);
        public static string valueOf(int v) => v.ToString(Jx.CI);
        public static string valueOf(long v) => v.ToString(Jx.CI);
        public static string valueOf(bool v) => v ? "true" : "false";
        public static string[] instancehelper_split(string s, string regex) => instancehelper_split(s, regex, 0);
        public static string[] instancehelper_split(string s, string regex, int limit)
        {
            // The pattern is run by .NET's Regex, so text captured by groups in it is put into the
            // result array as extra elements, which Java's split never does.
            string[] r = limit > 0 ? new Rx(regex).Split(s, limit) : Rx.Split(s, regex);
            if (r.Length == 1) return r;                   // no match: the string itself
            int n = r.Length;
            if (limit == 0) while (n > 0 && r[n - 1].Length == 0) n--;
            if (n == r.Length) return r;
            var t = new string[n]; S.Array.Copy(r, t, n); return t;
        }
        public static bool instancehelper_matches(string s, string regex) => Rx.IsMatch(s, "^(?:" + regex + ")\\z");
        /// <summary>
        /// The replacement string follows .NET rules, where a backslash is copied as it is and $$
        /// gives a dollar sign, while Java treats a backslash as an escape for the next character.
        /// </summary>
        public static string instancehelper_replaceAll(string s, string regex, string repl) => Rx.Replace(s, regex, repl);
        public static int instancehelper_length(string s) => s.Length;
        public static char instancehelper_charAt(string s, int i) => s[i];
        public static byte[] instancehelper_getBytes(string s) => Jx.UTF8.GetBytes(s);
        public static int instancehelper_compareTo(string s, string o)
        {
            int n = S.Math.Min(s.Length, o.Length);
            for (int i = 0; i < n; i++) if (s[i] != o[i]) return s[i] - o[i];
            return s.Length - o.Length;
        }
        public static int instancehelper_indexOf(string s, string o) => s.IndexOf(o, S.StringComparison.Ordinal);
        public static string instancehelper_substring(string s, int b, int e) => s.Substring(b, e - b);
        public static string newhelper(byte[] b) => Jx.UTF8.GetString(b);
    }

    public class Throwable : S.Exception
    {
        readonly string msg;
        public Throwable() { }
        public Throwable(string m) : base(m) { msg = m; }
        public virtual void printStackTrace() => instancehelper_printStackTrace(this);
        public virtual string getMessage() => msg;
        public virtual string toString() => GetType().FullName + (getMessage() != null ? ": " + getMessage() : "");
        public override string ToString() => toString();
        public static void instancehelper_printStackTrace(S.Exception e) => S.Console.Error.WriteLine(instancehelper_toString(e) + S.Environment.NewLine + e.StackTrace);
        public static string instancehelper_toString(S.Exception e) => (Jx.Map(e) ?? e) is Throwable t ? t.toString() : e.GetType().FullName + ": " + e.Message;
    }
    public class Exception : Throwable { public Exception() { } public Exception(string m) : base(m) { } }
    public class RuntimeException : Exception { public RuntimeException() { } public RuntimeException(string m) : base(m) { } }
    public class IllegalArgumentException : RuntimeException { public IllegalArgumentException() { } public IllegalArgumentException(string m) : base(m) { } }
    public class NumberFormatException : IllegalArgumentException { public NumberFormatException() { } public NumberFormatException(string m) : base(m) { } }
    public class IllegalStateException : RuntimeException { public IllegalStateException() { } public IllegalStateException(string m) : base(m) { } }
    public class InterruptedException : Exception { public InterruptedException() { } public InterruptedException(string m) : base(m) { } }
    public class IndexOutOfBoundsException : RuntimeException { public IndexOutOfBoundsException() { } public IndexOutOfBoundsException(string m) : base(m) { } }
    public class ArrayIndexOutOfBoundsException : IndexOutOfBoundsException { public ArrayIndexOutOfBoundsException(string m) : base(m) { } }
    public class NullPointerException : RuntimeException { public NullPointerException(string m) : base(m) { } }
    public class ClassCastException : RuntimeException { public ClassCastException(string m) : base(m) { } }

    public abstract class Number : Object
    {
        internal abstract long L { get; }
        internal abstract double D { get; }
        public virtual int intValue() => (int)L;
        public virtual long longValue() => L;
        public virtual double doubleValue() => D;
        public virtual float floatValue() => (float)D;
    }
    /// <summary>
    /// Equals and GetHashCode are left as object's here and in the other boxes below, so two
    /// Integer objects for the same value are unequal and valueOf makes a new one on each call,
    /// unlike Java, where equals compares values and valueOf caches -128 to 127.
    /// </summary>
    public sealed class Integer : Number
    {
        readonly int v; Integer(int v) { this.v = v; }
        internal override long L => v; internal override double D => v;
        public static Integer valueOf(int v) => new Integer(v);
        public static int parseInt(string s) => parseInt(s, 10);
        public static int parseInt(string s, int radix) => (int)Jx.Parse(s, radix, int.MinValue, int.MaxValue);
        public static string toHexString(int v) => ((uint)v).ToString("x");
        public static string toString(int v) => v.ToString(Jx.CI);
        public override string toString() => toString(v);
    }
    public sealed class Long : Number
    {
        readonly long v; Long(long v) { this.v = v; }
        internal override long L => v; internal override double D => v;
        public static Long valueOf(long v) => new Long(v);
        public static long parseLong(string s) => parseLong(s, 10);
        public static long parseLong(string s, int radix) => Jx.Parse(s, radix, long.MinValue, long.MaxValue);
        public override string toString() => v.ToString(Jx.CI);
    }
    public sealed class Short : Number
    {
        readonly short v; Short(short v) { this.v = v; }
        internal override long L => v; internal override double D => v;
        public static Short valueOf(short v) => new Short(v);
        public static short parseShort(string s, int radix) => (short)Jx.Parse(s, radix, short.MinValue, short.MaxValue);
        public static string toString(short v) => v.ToString(Jx.CI);
        public override string toString() => toString(v);
    }
    public sealed class Byte : Number
    {
        internal readonly byte v; Byte(byte v) { this.v = v; }
        internal override long L => (sbyte)v; internal override double D => (sbyte)v;
        public static Byte valueOf(byte v) => new Byte(v);
        public override string toString() => ((sbyte)v).ToString(Jx.CI);
    }
    public sealed class Double : Number
    {
        readonly double v; Double(double v) { this.v = v; }
        internal override long L => IKVM.Runtime.ByteCodeHelper.d2l(v); internal override double D => v;
        public override int intValue() => IKVM.Runtime.ByteCodeHelper.d2i(v);
        public static Double valueOf(double v) => new Double(v);
        public static double parseDouble(string s) => Jx.ParseD(s);
        public static double longBitsToDouble(long b) => S.BitConverter.Int64BitsToDouble(b);
        public override string toString() => Jx.Dbl(v);
    }
    public sealed class Float : Number
    {
        readonly float v; Float(float v) { this.v = v; }
        internal override long L => IKVM.Runtime.ByteCodeHelper.d2l(v); internal override double D => v;
        public override int intValue() => IKVM.Runtime.ByteCodeHelper.d2i(v);
        public override float floatValue() => v;
        public static Float valueOf(float v) => new Float(v);
        public static float parseFloat(string s) => (float)Jx.ParseD(s);
        public static float intBitsToFloat(int b) => S.BitConverter.ToSingle(S.BitConverter.GetBytes(b), 0);
        public override string toString() => Jx.Flt(v);
    }
    public sealed class Boolean : Object
    {
        readonly bool v; Boolean(bool v) { this.v = v; }
        /// <summary>
        /// A new Boolean on each call, not one of two shared instances as in Java, so comparing
        /// results by identity fails.
        /// </summary>
        public static Boolean valueOf(bool v) => new Boolean(v);
        public bool booleanValue() => v;
        public override string toString() => v ? "true" : "false";
    }

    public static class Math
    {
        public static double abs(double a) => S.Math.Abs(a);
        public static double asin(double a) => S.Math.Asin(a);
        public static double sqrt(double a) => S.Math.Sqrt(a);
    }

    public static class System
    {
        static readonly java.io.PrintStream o = new java.io.PrintStream();
        public static java.io.PrintStream @out => o;
        public static long currentTimeMillis() => S.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        public static void exit(int code) => S.Environment.Exit(code);
    }

    public sealed class StringBuilder : Object
    {
        readonly S.Text.StringBuilder b;
        public StringBuilder() { b = new S.Text.StringBuilder(); }
        public StringBuilder(string s) { b = new S.Text.StringBuilder(s); }
        public StringBuilder append(string s) { b.Append(s ?? "null"); return this; }
        public StringBuilder append(object o) { b.Append(Jx.Str(o)); return this; }
        public StringBuilder append(int v) { b.Append(v.ToString(Jx.CI)); return this; }
        public StringBuilder append(long v) { b.Append(v.ToString(Jx.CI)); return this; }
        public StringBuilder append(double v) { b.Append(Jx.Dbl(v)); return this; }
        public override string toString() => b.ToString();
    }
    /// <summary>
    /// Its methods are not synchronized, unlike those of Java's StringBuffer.
    /// </summary>
    public sealed class StringBuffer : Object
    {
        readonly S.Text.StringBuilder b;
        public StringBuffer() { b = new S.Text.StringBuilder(); }
        public StringBuffer(string s) { b = new S.Text.StringBuilder(s); }
        public StringBuffer append(string s) { b.Append(s ?? "null"); return this; }
        public StringBuffer append(object o) { b.Append(Jx.Str(o)); return this; }
        public StringBuffer append(char v) { b.Append(v); return this; }
        public StringBuffer append(char[] v) { b.Append(v); return this; }
        public override string toString() => b.ToString();
    }

    public class Thread : Object
    {
        public const int MIN_PRIORITY = 1, NORM_PRIORITY = 5;
        S.Threading.Thread t;
        int prio = NORM_PRIORITY;
        public virtual void run() { }
        public void start()
        {
            // The thread is a background thread, so the process can end while it still runs,
            // whereas a Java thread started from a non-daemon thread keeps the VM alive until it
            // finishes; a second start makes another thread instead of throwing
            // IllegalThreadStateException.
            t = new S.Threading.Thread(() =>
            {
                try { run(); }   // as in Java, an uncaught exception ends only this thread
                catch (S.Exception e) { S.Console.Error.Write("Exception in thread \"" + t.ManagedThreadId + "\" "); Throwable.instancehelper_printStackTrace(e); }
            }) { IsBackground = true };
            t.Priority = prio < NORM_PRIORITY ? S.Threading.ThreadPriority.Lowest : S.Threading.ThreadPriority.Normal;
            t.Start();
        }
        public void join() => t?.Join();
        /// <summary>
        /// Only stored for the next start: a running thread keeps its priority, and any value from
        /// NORM_PRIORITY up gives Normal.
        /// </summary>
        public void setPriority(int p) => prio = p;
        /// <summary>
        /// A negative value is not rejected with IllegalArgumentException as in Java: -1 becomes an
        /// endless wait and other negatives throw ArgumentOutOfRangeException.
        /// </summary>
        public static void sleep(long ms) => S.Threading.Thread.Sleep((int)ms);
    }

    public struct CharSequence
    {
        public object __ref;
        public static CharSequence Cast(object o) => new CharSequence { __ref = o };
    }

    // Helpers shared by the stand-in: Java number text, the Formatter subset, parsing and exception mapping.
    internal static class Jx
    {
        internal static readonly S.Globalization.CultureInfo CI = S.Globalization.CultureInfo.InvariantCulture;
        internal static readonly S.Text.Encoding UTF8 = new S.Text.UTF8Encoding(false);

        internal static string Str(object o) => o == null ? "null" : o is string s ? s : o is bool b ? (b ? "true" : "false")
            : o is double d ? Dbl(d) : o is float f ? Flt(f) : o is S.IFormattable x ? x.ToString(null, CI) : o.ToString();

        internal static string Dbl(double d) => JText(S.Math.Abs(d), S.Math.Abs(d).ToString("R", CI), d < 0 || (d == 0 && 1 / d < 0));
        internal static string Flt(float f) => JText(S.Math.Abs(f), S.Math.Abs(f).ToString("R", CI), f < 0 || (f == 0 && 1 / f < 0));

        // Java's Double.toString layout from the shortest round-trip digits r of the magnitude a.
        static string JText(double a, string r, bool neg)
        {
            if (double.IsNaN(a)) return "NaN";
            string sg = neg ? "-" : "";
            if (double.IsInfinity(a)) return sg + "Infinity";
            if (a == 0) return sg + "0.0";
            int e = 0, k = r.IndexOf('E');
            if (k >= 0) { e = int.Parse(r.Substring(k + 1), CI); r = r.Substring(0, k); }
            int dot = r.IndexOf('.');
            if (dot < 0) dot = r.Length; else r = r.Remove(dot, 1);
            int lead = 0;
            while (r[lead] == '0') lead++;
            string dg = r.Substring(lead).TrimEnd('0');
            int x = dot + e - lead - 1;                      // decimal exponent of the first digit
            if (a >= 1e-3 && a < 1e7)
            {
                if (x < 0) return sg + "0." + new string('0', -x - 1) + dg;
                return dg.Length > x + 1 ? sg + dg.Substring(0, x + 1) + "." + dg.Substring(x + 1) : sg + dg.PadRight(x + 1, '0') + ".0";
            }
            return sg + dg[0] + "." + (dg.Length > 1 ? dg.Substring(1) : "0") + "E" + x;
        }

        static readonly Rx Spec = new Rx(@"%([-#+ 0,(]*)(\d+)?(?:\.(\d+))?([a-zA-Z%])");

        // java.util.Formatter for %d %x %X %f %s %c with flag '0', width and precision.
        internal static string Format(string fmt, object[] args)
        {
            int ai = 0;
            return Spec.Replace(fmt, m =>
            {
                string fl = m.Groups[1].Value;
                int w = m.Groups[2].Success ? int.Parse(m.Groups[2].Value, CI) : 0;
                int p = m.Groups[3].Success ? int.Parse(m.Groups[3].Value, CI) : -1;
                char c = m.Groups[4].Value[0];
                if (ai >= args.Length) throw new IllegalArgumentException("Format specifier '" + m.Value + "'");
                object o = args[ai++];
                string s;
                switch (c)
                {
                    case 'd': s = Lng(o).ToString(CI); break;
                    case 'x': case 'X':
                        int bits = o is Integer || o is int ? 32 : o is Short || o is short ? 16 : o is Byte || o is byte || o is sbyte ? 8 : 64;
                        ulong u = (ulong)Lng(o);
                        if (bits < 64) u &= (1UL << bits) - 1;
                        s = u.ToString(c == 'x' ? "x" : "X"); break;
                    case 'f': s = Fixed(o is Number n ? n.doubleValue() : S.Convert.ToDouble(o, CI), p < 0 ? 6 : p); break;
                    case 's': s = Str(o); break;
                    case 'c': s = (o is Byte bb ? (char)bb.v : o is char ch ? ch : (char)Lng(o)).ToString(); break;
                    // %% and %n, which Java turns into a percent sign and a line end without using
                    // an argument, fail here with IllegalArgumentException.
                    default: throw new IllegalArgumentException("Conversion = '" + c + "'");
                }
                return Pad(s, w, fl);
            });
        }

        static long Lng(object o) => o is Number n ? n.longValue() : S.Convert.ToInt64(o, CI);

        static string Pad(string s, int w, string fl)
        {
            if (s.Length >= w) return s;
            // Only the '0' flag has an effect: with '-' the text is still padded on the left
            // instead of left-justified, ',', '+', ' ', '(' and '#' change nothing, and a
            // precision on %s does not cut the text as Java does.
            if (!fl.Contains("0")) return s.PadLeft(w);
            int k = s[0] == '-' ? 1 : 0;
            return s.Substring(0, k) + new string('0', w - s.Length) + s.Substring(k);
        }

        // %f: the decimal the double prints as (shortest digits), rounded HALF_UP to p places, sign kept for -0.0.
        static string Fixed(double v, int p)
        {
            if (double.IsNaN(v)) return "NaN";
            bool neg = v < 0 || (v == 0 && 1 / v < 0);
            double a = S.Math.Abs(v);
            if (double.IsInfinity(a)) return neg ? "-Infinity" : "Infinity";
            string s;
            if (a < 7.9e27 && decimal.TryParse(a.ToString("R", CI), S.Globalization.NumberStyles.Float, CI, out decimal m))
                s = decimal.Round(m, S.Math.Min(p, 28), S.MidpointRounding.AwayFromZero).ToString("F" + p, CI);
            else s = a.ToString("F" + p, CI);
            return neg ? "-" + s : s;
        }

        // Integer.parseInt/Long.parseLong: optional sign, digits of the radix only, NumberFormatException otherwise.
        internal static long Parse(string s, int radix, long min, long max)
        {
            if (s == null) throw new NumberFormatException("null");
            int i = s.Length > 0 && (s[0] == '-' || s[0] == '+') ? 1 : 0;
            if (i >= s.Length) throw new NumberFormatException("For input string: \"" + s + "\"");
            long r = 0;
            try
            {
                for (; i < s.Length; i++)
                {
                    char c = s[i];
                    int d = c >= '0' && c <= '9' ? c - '0' : c >= 'a' && c <= 'z' ? c - 'a' + 10 : c >= 'A' && c <= 'Z' ? c - 'A' + 10 : 99;
                    if (d >= radix) throw new S.OverflowException();
                    r = checked(r * radix - d);             // accumulate negatively so MIN_VALUE fits
                }
                if (s[0] != '-') r = checked(-r);
            }
            catch (S.OverflowException) { r = 0; min = 1; }
            if (r < min || r > max) throw new NumberFormatException("For input string: \"" + s + "\"" + (radix == 10 ? "" : " under radix " + radix));
            return r;
        }

        internal static double ParseD(string s)
        {
            if (s == null) throw new NullPointerException(null);
            string t = s.Trim();
            if (t.Length > 1 && "dDfF".IndexOf(t[t.Length - 1]) >= 0) t = t.Substring(0, t.Length - 1);
            // Java also accepts hexadecimal forms such as 0x1.8p1; double.TryParse does not, so
            // they give NumberFormatException here.
            if (t.Length == 0 || !double.TryParse(t, S.Globalization.NumberStyles.Float, CI, out double d))
                throw new NumberFormatException(s.Trim().Length == 0 ? "empty String" : "For input string: \"" + s + "\"");
            return d;
        }

        static bool Fatal(S.Exception e) => e is S.OutOfMemoryException || e is S.StackOverflowException || e is S.Threading.ThreadAbortException;

        // The Java view of an exception, as IKVM maps it; null for the Error-class failures.
        internal static S.Exception Map(S.Exception e)
        {
            if (e is Throwable) return e;
            if (Fatal(e)) return null;
            if (e is SIO.FileNotFoundException || e is SIO.DirectoryNotFoundException) return new java.io.FileNotFoundException(e.Message);
            if (e is SIO.EndOfStreamException) return new java.io.EOFException(e.Message);
            if (e is SIO.InvalidDataException) return new java.util.zip.ZipException(e.Message);
            if (e is SIO.IOException || e is S.UnauthorizedAccessException) return new java.io.IOException(e.Message);
            if (e is S.NullReferenceException) return new NullPointerException(null);
            if (e is S.IndexOutOfRangeException) return new ArrayIndexOutOfBoundsException(e.Message);
            if (e is S.ArgumentOutOfRangeException) return new IndexOutOfBoundsException(e.Message);
            if (e is S.InvalidCastException) return new ClassCastException(e.Message);
            return new RuntimeException(e.GetType().FullName + ": " + e.Message);
        }

        // Runs an I/O call so that .NET exceptions leave it as their java types.
        internal static T IO<T>(S.Func<T> f)
        {
            try { return f(); }
            catch (S.Exception e) when (!(e is Throwable) && !Fatal(e)) { throw Map(e); }
        }
        internal static void IO(S.Action f) => IO(() => { f(); return 0; });

        internal static SIO.FileStream Open(string p, SIO.FileMode m, SIO.FileAccess a)
        {
            try { return new SIO.FileStream(p, m, a, SIO.FileShare.ReadWrite); }
            catch (S.Exception e) when (e is SIO.IOException || e is S.UnauthorizedAccessException || e is S.ArgumentException || e is S.NotSupportedException)
            { throw new java.io.FileNotFoundException(p + " (" + e.Message + ")"); }
        }
    }
}
