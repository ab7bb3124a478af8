// Stands in for the NPlot charting library (only the members this project calls): the Windows Forms plot control.
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace NPlot.Windows
{
    /// <summary>
    /// A double-buffered control that draws its Inner surface, passes paint and mouse events to its interactions
    /// and shows RightMenu on a right-button release.
    /// </summary>
    public class PlotSurface2D : Control
    {
        public class Interactions
        {
            /// <summary>Hooks into the control's events; the base does nothing and asks for no redraw.</summary>
            public class Interaction
            {
                public virtual void DoPaint(PaintEventArgs pe, int width, int height) { }
                public virtual bool DoMouseMove(MouseEventArgs e, Control ctr, KeyEventArgs lastKeyEventArgs) { return false; }
                public virtual bool DoMouseLeave(EventArgs e, Control ctr) { return false; }
                public virtual bool DoMouseDown(MouseEventArgs e, Control ctr) { return false; }
                public virtual bool DoMouseUp(MouseEventArgs e, Control ctr) { return false; }
            }

            /// <summary>A left-button drag across the plot sets the X axis to the dragged range.</summary>
            public class HorizontalRangeSelection : Interaction
            {
                private int startX = -1;

                /// <summary>
                /// In this stub nothing is drawn while the mouse is dragged, because DoMouseMove is
                /// not overridden. NPlot's HorizontalRangeSelection shows the selected band as the
                /// mouse moves.
                /// </summary>
                public override bool DoMouseDown(MouseEventArgs e, Control ctr)
                {
                    startX = e.Button == MouseButtons.Left ? e.X : -1;
                    return false;
                }

                public override bool DoMouseUp(MouseEventArgs e, Control ctr)
                {
                    PlotSurface2D ps = (PlotSurface2D)ctr;
                    int x0 = startX;
                    startX = -1;
                    if (x0 < 0 || Math.Abs(e.X - x0) < 4 || ps.XAxis1 == null || ps.PhysicalXAxis1Cache == null) return false;
                    double a = ps.PhysicalXAxis1Cache.PhysicalToWorld(new Point(x0, e.Y), true);
                    double b = ps.PhysicalXAxis1Cache.PhysicalToWorld(e.Location, true);
                    ps.XAxis1.WorldMin = Math.Min(a, b);
                    ps.XAxis1.WorldMax = Math.Max(a, b);
                    return true;
                }
            }
        }

        /// <summary>A context menu built from PlotMenuItems, in the order given.</summary>
        public class PlotContextMenu
        {
            internal readonly ContextMenu Menu = new ContextMenu();

            public void SetMenuItems(ArrayList items)
            {
                Menu.MenuItems.Clear();
                foreach (PlotMenuItem item in items) Menu.MenuItems.Add(item.MenuItem);
            }

            public class PlotMenuItem
            {
                public MenuItem MenuItem { get; private set; }
                public PlotMenuItem(string text, int index, EventHandler callback) { MenuItem = new MenuItem(text, callback); }
            }

            public class PlotShowCoordinatesMenuItem : PlotMenuItem
            {
                public PlotShowCoordinatesMenuItem(string text, int index, EventHandler callback) : base(text, index, callback) { }
            }
        }

        private readonly NPlot.PlotSurface2D inner = new NPlot.PlotSurface2D();
        private readonly ArrayList interactions = new ArrayList();
        private KeyEventArgs lastKey;

        public PlotSurface2D()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint
                | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            BackColor = Color.White;
        }

        public NPlot.PlotSurface2D Inner { get { return inner; } }
        public Axis XAxis1 { get { return inner.XAxis1; } }
        public PhysicalAxis PhysicalXAxis1Cache { get { return inner.PhysicalXAxis1Cache; } }
        public PhysicalAxis PhysicalYAxis1Cache { get { return inner.PhysicalYAxis1Cache; } }
        public SmoothingMode SmoothingMode { get { return inner.SmoothingMode; } set { inner.SmoothingMode = value; } }
        public Legend Legend { get { return inner.Legend; } set { inner.Legend = value; } }
        public int LegendZOrder { get { return inner.LegendZOrder; } set { inner.LegendZOrder = value; } }
        public PlotContextMenu RightMenu { get; set; }

        public void Add(IDrawable p) { inner.Add(p); Invalidate(); }
        public void Remove(IDrawable p, bool updateAxes) { inner.Remove(p, updateAxes); Invalidate(); }

        /// <summary>Drops plots, axes, legend and interactions.</summary>
        public void Clear() { inner.Clear(); interactions.Clear(); Invalidate(); }

        public void AddInteraction(Interactions.Interaction i) { interactions.Add(i); }

        public void CopyToClipboard()
        {
            Bitmap b = new Bitmap(Math.Max(1, ClientSize.Width), Math.Max(1, ClientSize.Height));
            using (Graphics g = Graphics.FromImage(b)) inner.Draw(g, new Rectangle(Point.Empty, b.Size), Font, false);
            Clipboard.SetImage(b);
        }

        public void Print(bool preview)
        {
            using (PrintDocument doc = new PrintDocument())
            {
                doc.PrintPage += (s, e) => inner.Draw(e.Graphics, e.MarginBounds, Font, false);
                if (!preview) { doc.Print(); return; }
                using (PrintPreviewDialog d = new PrintPreviewDialog()) { d.Document = doc; d.ShowDialog(); }
            }
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            foreach (Interactions.Interaction i in interactions.ToArray()) i.DoPaint(pe, Width, Height);
            inner.Draw(pe.Graphics, ClientRectangle, Font, true);
            base.OnPaint(pe);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            bool redraw = false;
            foreach (Interactions.Interaction i in interactions.ToArray()) redraw |= i.DoMouseMove(e, this, lastKey);
            if (redraw) Refresh();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            bool redraw = false;
            foreach (Interactions.Interaction i in interactions.ToArray()) redraw |= i.DoMouseLeave(e, this);
            if (redraw) Refresh();
        }

        protected override void OnKeyDown(KeyEventArgs e) { lastKey = e; base.OnKeyDown(e); }
        protected override void OnKeyUp(KeyEventArgs e) { lastKey = null; base.OnKeyUp(e); }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            bool redraw = false;
            foreach (Interactions.Interaction i in interactions.ToArray()) redraw |= i.DoMouseDown(e, this);
            if (redraw) Refresh();
        }

        /// <summary>The interactions see the release before the MouseUp handlers do.</summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            bool redraw = false;
            foreach (Interactions.Interaction i in interactions.ToArray()) redraw |= i.DoMouseUp(e, this);
            if (redraw) Refresh();
            base.OnMouseUp(e);
            if (e.Button == MouseButtons.Right && RightMenu != null) RightMenu.Menu.Show(this, e.Location);
        }
    }
}
