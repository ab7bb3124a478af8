// Stands in for the NPlot charting library (only the members this project calls): the surface, axes and plots.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace NPlot
{
    /// <summary>Anything the surface can draw in world coordinates.</summary>
    public interface IDrawable
    {
        void Draw(Graphics g, PhysicalAxis xAxis, PhysicalAxis yAxis);
    }

    public struct PointD
    {
        public double X;
        public double Y;
        public PointD(double x, double y) { X = x; Y = y; }
    }

    /// <summary>The world range an axis shows.</summary>
    public class Axis
    {
        public double WorldMin { get; set; }
        public double WorldMax { get; set; }
        internal Axis(double min, double max) { WorldMin = min; WorldMax = max; }
    }

    /// <summary>An axis as drawn: a world range laid along a pixel line from PhysicalMin to PhysicalMax.</summary>
    public class PhysicalAxis
    {
        private readonly double min, max;
        private readonly PointF pMin, pMax;

        internal PhysicalAxis(double worldMin, double worldMax, PointF physicalMin, PointF physicalMax)
        {
            min = worldMin; max = worldMax; pMin = physicalMin; pMax = physicalMax;
        }

        public PointF WorldToPhysical(double coord, bool clip)
        {
            double t = (coord - min) / (max - min);
            if (clip) t = Math.Max(0, Math.Min(1, t));
            return new PointF((float)(pMin.X + t * (pMax.X - pMin.X)), (float)(pMin.Y + t * (pMax.Y - pMin.Y)));
        }

        public double PhysicalToWorld(Point p, bool clip)
        {
            double dx = pMax.X - pMin.X, dy = pMax.Y - pMin.Y;
            double t = ((p.X - pMin.X) * dx + (p.Y - pMin.Y) * dy) / (dx * dx + dy * dy);
            if (clip) t = Math.Max(0, Math.Min(1, t));
            return min + t * (max - min);
        }

        internal static PointF Map(PhysicalAxis xa, PhysicalAxis ya, double x, double y)
        {
            // Far-off points are pulled in so that GDI+ is not handed huge coordinates when zoomed in.
            float px = xa.WorldToPhysical(x, false).X, py = ya.WorldToPhysical(y, false).Y;
            return new PointF(Math.Max(-1e6f, Math.Min(1e6f, px)), Math.Max(-1e6f, Math.Min(1e6f, py)));
        }
    }

    /// <summary>A series of (x, y) points. The data objects are kept as given (IList of boxed numbers); no abscissa means 0, 1, 2...</summary>
    public abstract class SequencePlot : IDrawable
    {
        public object AbscissaData { get; set; }
        public object OrdinateData { get; set; }
        public string Label { get; set; }

        internal PointD[] Points()
        {
            IList ys = OrdinateData as IList, xs = AbscissaData as IList;
            if (ys == null) return new PointD[0];
            int n = xs == null ? ys.Count : Math.Min(xs.Count, ys.Count);
            PointD[] p = new PointD[n];
            for (int i = 0; i < n; i++)
                p[i] = new PointD(xs == null ? i : Convert.ToDouble(xs[i]), Convert.ToDouble(ys[i]));
            return p;
        }

        /// <summary>Widens the given box by the finite points; false when there are none.</summary>
        internal bool Widen(ref double x0, ref double x1, ref double y0, ref double y1)
        {
            bool any = false;
            foreach (PointD p in Points())
            {
                if (!Finite(p.X) || !Finite(p.Y)) continue;
                x0 = Math.Min(x0, p.X); x1 = Math.Max(x1, p.X); y0 = Math.Min(y0, p.Y); y1 = Math.Max(y1, p.Y);
                any = true;
            }
            return any;
        }

        internal static bool Finite(double v) { return !double.IsNaN(v) && !double.IsInfinity(v); }

        public abstract void Draw(Graphics g, PhysicalAxis xAxis, PhysicalAxis yAxis);
        internal abstract void DrawLegendSample(Graphics g, RectangleF r);
    }

    /// <summary>Points joined by a polyline drawn with Pen; a non-finite value breaks the line.</summary>
    public class LinePlot : SequencePlot
    {
        public Pen Pen { get; set; } = new Pen(Color.Black);

        public override void Draw(Graphics g, PhysicalAxis xAxis, PhysicalAxis yAxis)
        {
            List<PointF> run = new List<PointF>();
            foreach (PointD p in Points())
            {
                if (Finite(p.X) && Finite(p.Y)) { run.Add(PhysicalAxis.Map(xAxis, yAxis, p.X, p.Y)); continue; }
                Flush(g, run);
            }
            Flush(g, run);
        }

        private void Flush(Graphics g, List<PointF> run)
        {
            if (run.Count >= 2) g.DrawLines(Pen, run.ToArray());
            run.Clear();
        }

        internal override void DrawLegendSample(Graphics g, RectangleF r)
        {
            g.DrawLine(Pen, r.Left, r.Top + r.Height / 2, r.Right, r.Top + r.Height / 2);
        }
    }

    /// <summary>A marker at every point.</summary>
    public class PointPlot : SequencePlot
    {
        public Marker Marker { get; set; } = new Marker(Marker.MarkerType.FilledCircle, 4, Color.Black);

        public override void Draw(Graphics g, PhysicalAxis xAxis, PhysicalAxis yAxis)
        {
            RectangleF clip = g.VisibleClipBounds;
            clip.Inflate(Marker.Size, Marker.Size);
            List<PointF> pts = new List<PointF>();
            foreach (PointD p in Points())
            {
                if (!Finite(p.X) || !Finite(p.Y)) continue;
                PointF q = PhysicalAxis.Map(xAxis, yAxis, p.X, p.Y);
                if (clip.Contains(q)) pts.Add(q);
            }
            Marker.Draw(g, pts);
        }

        internal override void DrawLegendSample(Graphics g, RectangleF r)
        {
            Marker.Draw(g, new[] { new PointF(r.Left + r.Width / 2, r.Top + r.Height / 2) });
        }
    }

    public class Marker
    {
        /// <summary>
        /// This stub has only two of NPlot's many marker types, and Draw paints any type other than
        /// FilledCircle as a diagonal cross.
        /// </summary>
        public enum MarkerType { FilledCircle, Cross2 }

        internal readonly MarkerType Type;
        internal readonly int Size;
        internal readonly Color Color;

        public Marker(MarkerType type, int size, Color color) { Type = type; Size = size; Color = color; }

        internal void Draw(Graphics g, IEnumerable<PointF> at)
        {
            float h = Size / 2f;
            using (Brush b = new SolidBrush(Color))
            using (Pen p = new Pen(Color, Math.Max(1f, Size / 7f)))
                foreach (PointF c in at)
                {
                    if (Type == MarkerType.FilledCircle) { g.FillEllipse(b, c.X - h, c.Y - h, Size, Size); continue; }
                    g.DrawLine(p, c.X - h, c.Y - h, c.X + h, c.Y + h);
                    g.DrawLine(p, c.X - h, c.Y + h, c.X + h, c.Y - h);
                }
        }
    }

    /// <summary>Text centred above a world point.</summary>
    public class TextItem : IDrawable
    {
        private static readonly Font font = new Font(FontFamily.GenericSansSerif, 8.25f);
        internal readonly PointD at;
        private readonly string text;

        public TextItem(PointD position, string text) { at = position; this.text = text; }

        public void Draw(Graphics g, PhysicalAxis xAxis, PhysicalAxis yAxis)
        {
            PointF p = PhysicalAxis.Map(xAxis, yAxis, at.X, at.Y);
            SizeF s = g.MeasureString(text, font);
            g.DrawString(text, font, Brushes.Black, p.X - s.Width / 2, p.Y - s.Height);
        }
    }

    /// <summary>A box naming each labelled plot beside its line or marker, placed at a corner of the plot area.</summary>
    public class Legend
    {
        public enum Placement { Inside, Outside }

        internal PlotSurface2D.XAxisPosition XAttach = PlotSurface2D.XAxisPosition.Top;
        internal PlotSurface2D.YAxisPosition YAttach = PlotSurface2D.YAxisPosition.Right;
        public Placement HorizontalEdgePlacement { get; set; } = Placement.Outside;
        public Placement VerticalEdgePlacement { get; set; } = Placement.Inside;
        public int XOffset { get; set; }
        public int YOffset { get; set; }

        public void AttachTo(PlotSurface2D.XAxisPosition xAxis, PlotSurface2D.YAxisPosition yAxis)
        {
            XAttach = xAxis; YAttach = yAxis;
        }

        private static List<SequencePlot> Entries(IEnumerable drawables)
        {
            List<SequencePlot> l = new List<SequencePlot>();
            foreach (object d in drawables)
                if (d is SequencePlot && !string.IsNullOrEmpty(((SequencePlot)d).Label)) l.Add((SequencePlot)d);
            return l;
        }

        internal Size Measure(Graphics g, Font font, IEnumerable drawables)
        {
            List<SequencePlot> l = Entries(drawables);
            if (l.Count == 0) return Size.Empty;
            float w = 0;
            foreach (SequencePlot p in l) w = Math.Max(w, g.MeasureString(p.Label, font).Width);
            return new Size((int)w + 34, l.Count * (font.Height + 2) + 6);
        }

        internal void Draw(Graphics g, Font font, Rectangle area, Rectangle bounds, IEnumerable drawables)
        {
            Size s = Measure(g, font, drawables);
            if (s.IsEmpty) return;
            bool outH = HorizontalEdgePlacement == Placement.Outside, outV = VerticalEdgePlacement == Placement.Outside;
            int x = YAttach == PlotSurface2D.YAxisPosition.Right
                ? (outH ? area.Right + 24 : area.Right - s.Width - 4) : (outH ? area.Left - s.Width - 24 : area.Left + 4);
            int y = XAttach == PlotSurface2D.XAxisPosition.Bottom
                ? (outV ? area.Bottom : area.Bottom - s.Height - 4) : (outV ? area.Top - s.Height : area.Top + 4);
            x = Math.Max(bounds.Left, Math.Min(bounds.Right - s.Width - 1, x + XOffset));
            y = Math.Max(bounds.Top, Math.Min(bounds.Bottom - s.Height - 1, y + YOffset));
            g.FillRectangle(Brushes.White, x, y, s.Width, s.Height);
            g.DrawRectangle(Pens.Black, x, y, s.Width, s.Height);
            int row = y + 3;
            foreach (SequencePlot p in Entries(drawables))
            {
                p.DrawLegendSample(g, new RectangleF(x + 4, row, 22, font.Height));
                g.DrawString(p.Label, font, Brushes.Black, x + 30, row);
                row += font.Height + 2;
            }
        }
    }

    /// <summary>
    /// The drawing state of a surface: plots, axes, legend, and the plot area and axis mappings of the last draw.
    /// </summary>
    public class PlotSurface2D
    {
        public enum XAxisPosition { Top, Bottom }
        public enum YAxisPosition { Left, Right }

        private readonly ArrayList drawables = new ArrayList();

        public Axis XAxis1 { get; private set; }
        public Axis YAxis1 { get; private set; }
        public Rectangle PlotAreaBoundingBoxCache { get; private set; }
        public PhysicalAxis PhysicalXAxis1Cache { get; private set; }
        public PhysicalAxis PhysicalYAxis1Cache { get; private set; }
        internal Legend Legend;
        internal int LegendZOrder;
        internal SmoothingMode SmoothingMode = SmoothingMode.Default;

        /// <summary>Appends; the axes are made on the first plot with data and widened to hold every plot's data and every text's point.</summary>
        internal void Add(IDrawable p)
        {
            drawables.Add(p);
            TextItem t = p as TextItem;
            if (t != null && YAxis1 != null) { YAxis1.WorldMin = Math.Min(YAxis1.WorldMin, t.at.Y); YAxis1.WorldMax = Math.Max(YAxis1.WorldMax, t.at.Y); }
            SequencePlot sp = p as SequencePlot;
            double x0 = double.MaxValue, x1 = double.MinValue, y0 = double.MaxValue, y1 = double.MinValue;
            if (sp == null || !sp.Widen(ref x0, ref x1, ref y0, ref y1)) return;
            if (XAxis1 == null) { XAxis1 = new Axis(x0, x1); YAxis1 = new Axis(y0, y1); return; }
            XAxis1.WorldMin = Math.Min(XAxis1.WorldMin, x0); XAxis1.WorldMax = Math.Max(XAxis1.WorldMax, x1);
            YAxis1.WorldMin = Math.Min(YAxis1.WorldMin, y0); YAxis1.WorldMax = Math.Max(YAxis1.WorldMax, y1);
        }

        /// <summary>Removes that very object (an equal-looking new one is not found); the axes stay (every caller passes updateAxes false).</summary>
        internal void Remove(IDrawable p, bool updateAxes)
        {
            // In this stub updateAxes is ignored, so the axes keep the removed plot's range. NPlot
            // refits the axes to the remaining drawables when updateAxes is true.
            drawables.Remove(p);
        }

        internal void Clear()
        {
            drawables.Clear();
            XAxis1 = YAxis1 = null;
            Legend = null;
        }

        private static void Range(Axis a, out double lo, out double hi)
        {
            lo = a.WorldMin; hi = a.WorldMax;
            if (!SequencePlot.Finite(lo) || !SequencePlot.Finite(hi)) { lo = 0; hi = 1; }
            if (lo == hi) { double pad = lo == 0 ? 1 : Math.Abs(lo) * 0.1; lo -= pad; hi += pad; }
        }

        /// <summary>Round values (1, 2 or 5 times a power of ten apart) over [a, b], about n of them.</summary>
        private static List<double> Ticks(double a, double b, int n, out int decimals)
        {
            double lo = Math.Min(a, b), hi = Math.Max(a, b);
            double raw = (hi - lo) / Math.Max(1, n), mag = Math.Pow(10, Math.Floor(Math.Log10(raw))), f = raw / mag;
            double step = (f < 1.5 ? 1 : f < 3 ? 2 : f < 7 ? 5 : 10) * mag;
            decimals = Math.Max(0, Math.Min(15, -(int)Math.Floor(Math.Log10(step))));
            List<double> t = new List<double>();
            for (double v = Math.Ceiling(lo / step) * step; v <= hi + step * 1e-9 && t.Count < 200; v += step)
                t.Add(Math.Abs(v) < step * 1e-9 ? 0 : v);
            return t;
        }

        /// <summary>Draws into bounds; keepCaches records the plot area and axis mappings (screen paints only).</summary>
        internal void Draw(Graphics g, Rectangle bounds, Font font, bool keepCaches)
        {
            g.SmoothingMode = SmoothingMode;
            g.FillRectangle(Brushes.White, bounds);
            if (XAxis1 == null || YAxis1 == null)
            {
                if (keepCaches) { PhysicalXAxis1Cache = PhysicalYAxis1Cache = null; PlotAreaBoundingBoxCache = Rectangle.Empty; }
                return;
            }
            double x0, x1, y0, y1;
            Range(XAxis1, out x0, out x1);
            Range(YAxis1, out y0, out y1);
            const int tick = 4;
            int fh = font.Height, top = fh / 2 + 8, bottom = tick + fh + 8, right = 20, left;
            Size leg = Legend == null ? Size.Empty : Legend.Measure(g, font, drawables);
            bool legOut = !leg.IsEmpty && Legend.HorizontalEdgePlacement == Legend.Placement.Outside;
            if (legOut && Legend.YAttach == YAxisPosition.Right) right += leg.Width + 24;

            int yDec, xDec;
            List<double> yt = Ticks(y0, y1, Math.Max(2, (bounds.Height - top - bottom) / 40), out yDec);
            float labelW = 0;
            foreach (double v in yt) labelW = Math.Max(labelW, g.MeasureString(v.ToString("F" + yDec), font).Width);
            left = tick + (int)labelW + 8 + (legOut && Legend.YAttach == YAxisPosition.Left ? leg.Width + 24 : 0);
            Rectangle area = new Rectangle(bounds.X + left, bounds.Y + top,
                Math.Max(1, bounds.Width - left - right), Math.Max(1, bounds.Height - top - bottom));
            PhysicalAxis px = new PhysicalAxis(x0, x1, new PointF(area.Left, area.Bottom), new PointF(area.Right, area.Bottom));
            PhysicalAxis py = new PhysicalAxis(y0, y1, new PointF(area.Left, area.Bottom), new PointF(area.Left, area.Top));
            if (keepCaches) { PlotAreaBoundingBoxCache = area; PhysicalXAxis1Cache = px; PhysicalYAxis1Cache = py; }

            foreach (double v in yt)
            {
                float y = py.WorldToPhysical(v, false).Y;
                string s = v.ToString("F" + yDec);
                SizeF sz = g.MeasureString(s, font);
                g.DrawLine(Pens.Black, area.Left - tick, y, area.Left, y);
                g.DrawString(s, font, Brushes.Black, area.Left - tick - 2 - sz.Width, y - sz.Height / 2);
            }
            foreach (double v in Ticks(x0, x1, Math.Max(2, area.Width / 80), out xDec))
            {
                float x = px.WorldToPhysical(v, false).X;
                string s = v.ToString("F" + xDec);
                SizeF sz = g.MeasureString(s, font);
                g.DrawLine(Pens.Black, x, area.Bottom, x, area.Bottom + tick);
                g.DrawString(s, font, Brushes.Black, x - sz.Width / 2, area.Bottom + tick + 2);
            }

            if (Legend != null && LegendZOrder < 0) Legend.Draw(g, font, area, bounds, drawables);
            Region oldClip = g.Clip;
            foreach (IDrawable d in drawables.ToArray())
            {
                // Lines and points keep to the plot area; a text above its point may rise past it.
                if (d is TextItem) g.Clip = oldClip; else g.SetClip(new Rectangle(area.X, area.Y, area.Width + 1, area.Height + 1));
                d.Draw(g, px, py);
            }
            g.Clip = oldClip;
            g.DrawRectangle(Pens.Black, area);
            if (Legend != null && LegendZOrder >= 0) Legend.Draw(g, font, area, bounds, drawables);
        }
    }
}
