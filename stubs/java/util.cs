// Stand-in for the Java class library (java.util, java.util.regex, java.text) as IKVM exposes it to C#; only the members this project calls.
namespace java.util
{
    using S = global::System;
    using G = global::System.Collections.Generic;
    using global::System.Linq;
    using Jx = java.lang.Jx;

    public interface Iterator { bool hasNext(); object next(); }
    public interface Collection { }
    public interface List : Collection { bool add(object o); object get(int i); int size(); Iterator iterator(); }
    public interface Set : Collection { Iterator iterator(); }
    public interface Map { object put(object k, object v); }
    public interface Comparator { int compare(object o1, object o2); bool equals(object obj); }

    public class ArrayList : java.lang.Object, List
    {
        internal G.List<object> l = new G.List<object>();
        int modCount;   // as in Java, an iterator fails once the list is added to or removed from under it
        public ArrayList() { }
        /// <summary>
        /// Any collection other than an ArrayList fails the cast here, where Java copies from any
        /// Collection.
        /// </summary>
        public ArrayList(Collection c) { l.AddRange(((ArrayList)c).l); }
        public virtual bool add(object o) { l.Add(o); modCount++; return true; }
        public virtual object get(int i) => i >= 0 && i < l.Count ? l[i] : throw new java.lang.IndexOutOfBoundsException("Index: " + i + ", Size: " + l.Count);
        public virtual int size() => l.Count;
        public virtual void clear() { l.Clear(); modCount++; }
        public virtual object remove(int i) { object o = get(i); l.RemoveAt(i); modCount++; return o; }
        public virtual Iterator iterator() => new It(this);
        sealed class It : Iterator
        {
            readonly ArrayList a; readonly int mod; int i;
            internal It(ArrayList a) { this.a = a; mod = a.modCount; }
            public bool hasNext() => i < a.size();
            /// <summary>
            /// Past the last element this throws IndexOutOfBoundsException from get, where Java's
            /// iterator throws NoSuchElementException.
            /// </summary>
            public object next() => a.modCount == mod ? a.get(i++) : throw new ConcurrentModificationException();
        }
    }

    public class ConcurrentModificationException : java.lang.RuntimeException { }

    // Collections.synchronizedList: a view of the same elements whose calls are locked.
    internal sealed class SyncList : ArrayList
    {
        /// <summary>
        /// The view shares the elements but not modCount, so a change through one side does not
        /// fail the other side's iterators, unlike Java.
        /// </summary>
        internal SyncList(ArrayList a) { l = a.l; }
        public override bool add(object o) { lock (l) return base.add(o); }
        public override object get(int i) { lock (l) return base.get(i); }
        public override int size() { lock (l) return base.size(); }
        public override void clear() { lock (l) base.clear(); }
        public override object remove(int i) { lock (l) return base.remove(i); }
    }

    // Iterates its keys in insertion order.
    public class HashMap : java.lang.Object, Map
    {
        static readonly object NullKey = new object();
        readonly G.Dictionary<object, object> d = new G.Dictionary<object, object>();
        readonly ArrayList keys = new ArrayList();
        public object put(object k, object v)
        {
            if (!d.TryGetValue(k ?? NullKey, out object old)) keys.add(k);
            d[k ?? NullKey] = v;
            return old;
        }
        public object get(object k) => d.TryGetValue(k ?? NullKey, out object v) ? v : null;
        public bool containsKey(object k) => d.ContainsKey(k ?? NullKey);
        /// <summary>
        /// This key set is a copy taken now, where Java's keySet is a live view of the map.
        /// </summary>
        public Set keySet() => new KeySet(new ArrayList(keys));
        sealed class KeySet : java.lang.Object, Set
        {
            readonly ArrayList a;
            internal KeySet(ArrayList a) { this.a = a; }
            public Iterator iterator() => a.iterator();
        }
    }

    public static class Collections
    {
        // Stable, as Java's merge sort: equal elements keep their order.
        public static void sort(List l, Comparator c)
        {
            // Only an ArrayList is accepted and a null comparator throws, where Java sorts any
            // List and uses natural order for null.
            var a = ((ArrayList)l).l;
            lock (a)
            {
                var s = a.OrderBy(x => x, G.Comparer<object>.Create(c.compare)).ToList();
                a.Clear(); a.AddRange(s);
            }
        }
        public static List synchronizedList(List l) => new SyncList((ArrayList)l);
    }

    public sealed class TimeZone : java.lang.Object
    {
        internal readonly S.TimeZoneInfo z;
        TimeZone(S.TimeZoneInfo z) { this.z = z; }
        internal static TimeZone Default => new TimeZone(S.TimeZoneInfo.Local);
        // "UTC", "GMT", "GMT+0000", "GMT+9", "GMT-05:30" or a zone id; an unknown id is GMT, as in Java.
        public static TimeZone getTimeZone(string id)
        {
            // Ids such as "UTC+5" are taken as offsets here, where Java parses custom offsets only
            // after "GMT" and gives GMT otherwise.
            var m = global::System.Text.RegularExpressions.Regex.Match(id, @"^(?:GMT|UTC)(?:([+-])(\d{1,2}):?(\d{2})?)?$");
            if (m.Success)
            {
                if (!m.Groups[1].Success) return new TimeZone(S.TimeZoneInfo.Utc);
                var off = new S.TimeSpan(int.Parse(m.Groups[2].Value), m.Groups[3].Success ? int.Parse(m.Groups[3].Value) : 0, 0);
                if (m.Groups[1].Value == "-") off = -off;
                return new TimeZone(off == S.TimeSpan.Zero ? S.TimeZoneInfo.Utc : S.TimeZoneInfo.CreateCustomTimeZone(id, off, id, id));
            }
            try { return new TimeZone(S.TimeZoneInfo.FindSystemTimeZoneById(id)); }
            catch (S.Exception) { return new TimeZone(S.TimeZoneInfo.Utc); }
        }
    }

    public sealed class Date : java.lang.Object
    {
        internal readonly long ms;
        internal Date(long ms) { this.ms = ms; }
    }

    // A Gregorian calendar over epoch milliseconds in one zone: months 0-based, lenient set/add,
    // weeks starting on Sunday with at least one day in week 1 (as for ja_JP).
    public sealed class Calendar : java.lang.Object
    {
        public const int YEAR = 1, MONTH = 2, WEEK_OF_YEAR = 3, DATE = 5, DAY_OF_MONTH = 5,
            HOUR_OF_DAY = 11, MINUTE = 12, SECOND = 13, MILLISECOND = 14, ZONE_OFFSET = 15;
        static readonly S.DateTime Epoch = new S.DateTime(1970, 1, 1);
        readonly S.TimeZoneInfo z;
        long ms;
        Calendar(TimeZone tz) { z = tz.z; ms = java.lang.System.currentTimeMillis(); }
        public static Calendar getInstance() => new Calendar(TimeZone.Default);
        public static Calendar getInstance(TimeZone z) => new Calendar(z);

        S.DateTime Wall
        {
            get { var u = Epoch.AddTicks(ms * S.TimeSpan.TicksPerMillisecond); return u + z.GetUtcOffset(S.DateTime.SpecifyKind(u, S.DateTimeKind.Utc)); }
            set => ms = (value - z.GetUtcOffset(value) - Epoch).Ticks / S.TimeSpan.TicksPerMillisecond;
        }

        public int get(int f)
        {
            var w = Wall;
            switch (f)
            {
                case YEAR: return w.Year;
                case MONTH: return w.Month - 1;
                case WEEK_OF_YEAR: return Week(w.Date);
                case DATE: return w.Day;
                case HOUR_OF_DAY: return w.Hour;
                case MINUTE: return w.Minute;
                case SECOND: return w.Second;
                case MILLISECOND: return w.Millisecond;
                case ZONE_OFFSET: return (int)z.BaseUtcOffset.TotalMilliseconds;
                default: throw new java.lang.IllegalArgumentException("field " + f);
            }
        }

        static int Week(S.DateTime d)
        {
            var sunday = d.AddDays(-(int)d.DayOfWeek);
            if (d.Month == 12 && sunday.AddDays(6).Year > d.Year) return 1;   // the week holding next 1 January
            var jan1 = new S.DateTime(d.Year, 1, 1);
            return (int)((sunday - jan1.AddDays(-(int)jan1.DayOfWeek)).TotalDays / 7) + 1;
        }

        // Sets the wall-clock fields leniently: out-of-range values roll into the larger fields.
        void Set(int y, int mo, int d, int h, int mi, int s, int msec)
        {
            y += (int)S.Math.Floor(mo / 12.0); mo = ((mo % 12) + 12) % 12;
            Wall = new S.DateTime(y, mo + 1, 1).AddDays(d - 1).AddHours(h).AddMinutes(mi).AddSeconds(s).AddMilliseconds(msec);
        }
        public void set(int f, int v)
        {
            var w = Wall;
            int[] a = { w.Year, w.Month - 1, w.Day, w.Hour, w.Minute, w.Second, w.Millisecond };
            int i = S.Array.IndexOf(new[] { YEAR, MONTH, DATE, HOUR_OF_DAY, MINUTE, SECOND, MILLISECOND }, f);
            if (i < 0) throw new java.lang.IllegalArgumentException("field " + f);
            a[i] = v;
            Set(a[0], a[1], a[2], a[3], a[4], a[5], a[6]);
        }
        public void set(int y, int mo, int d, int h, int mi, int s) => Set(y, mo, d, h, mi, s, Wall.Millisecond);
        public void add(int f, int amount)
        {
            // Other fields go through lenient set, so adding one month to 31 January 2023 gives 31
            // February, which rolls to 3 March, where Java clamps to 28 February.
            if (f == HOUR_OF_DAY) ms += amount * 3600000L;
            else set(f, get(f) + amount);
        }
        public Date getTime() => new Date(ms);
        public long getTimeInMillis() => ms;
        public void setTimeInMillis(long v) => ms = v;

        internal static S.DateTime LocalWall(long ms) => new Calendar(TimeZone.Default) { ms = ms }.Wall;
    }
}

namespace java.util.regex
{
    using Rx = global::System.Text.RegularExpressions;

    public sealed class Pattern : java.lang.Object
    {
        readonly Rx.Regex re;
        Pattern(string s) { re = new Rx.Regex(s); }
        public static Pattern compile(string re) => new Pattern(re);
        public Matcher matcher(java.lang.CharSequence s) => matcher(s.__ref?.ToString());
        public Matcher matcher(string s) => new Matcher(re, s);
    }
    public sealed class Matcher : java.lang.Object
    {
        readonly Rx.Regex re; readonly string s; Rx.Match m;
        internal Matcher(Rx.Regex re, string s) { this.re = re; this.s = s; }
        public bool find() { m = m == null ? re.Match(s) : m.NextMatch(); return m.Success; }
        public string group(int g)
        {
            if (m == null || !m.Success) throw new java.lang.IllegalStateException("No match found");
            // A negative group gives an unsuccessful .NET group and so null here, where Java
            // throws IndexOutOfBoundsException.
            if (g > groupCount()) throw new java.lang.IndexOutOfBoundsException("No group " + g);
            return m.Groups[g].Success ? m.Groups[g].Value : null;
        }
        public int groupCount() => re.GetGroupNumbers().Length - 1;
    }
}

namespace java.text
{
    public abstract class DateFormat : java.lang.Object
    {
        internal string pattern;
        // The Java pattern letters used here (y M d H h m s) mean the same in a .NET custom format.
        public string format(java.util.Date d) => java.util.Calendar.LocalWall(d.ms).ToString(pattern, java.lang.Jx.CI);
    }
    public class SimpleDateFormat : DateFormat { public SimpleDateFormat(string p) { pattern = p; } }
}
