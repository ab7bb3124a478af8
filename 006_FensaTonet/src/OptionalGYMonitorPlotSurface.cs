/*
 * Plots an R-GY scatter for each car-status array, with each converter's getVals against getVals2,
 * plus a least-squares regression line over the same points, optionally limited to a time or
 * distance window. setOrgDst removes the current points and lines, stores the window and rebuilds
 * them; addLinePlot rebuilds with no window, and removeLinePlot clears the window and both plot
 * lists. _addLinePlot fits each drawn series with getSaisyouJijyouhou, keeping points in m_penAry
 * and lines in m_linePlotAry so they can be removed later. The getMarker methods sample each
 * visible converter at a given time.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using NPlot;
using NPlot.Windows;
using Marker = NPlot.Marker;

namespace FensaTo.net
{
    public class OptionalGYMonitorPlotSurface : OptionalPlotSurface
    {

        /// <summary>
        /// Sentinel for an unset window bound; the full data is plotted while both bounds hold it.
        /// </summary>
        private const double NODEF = -999999;
        private double m_org = NODEF;
        private double m_dst = NODEF;
        /// <summary>
        /// The point series and regression lines from the latest _addLinePlot. _addLinePlot
        /// replaces both lists without removing their old entries from the surface.
        /// </summary>
        private System.Collections.ArrayList m_penAry = new System.Collections.ArrayList();
        private System.Collections.ArrayList m_linePlotAry = new System.Collections.ArrayList();
        /// <summary>
        /// Last time-shift version seen by getMarkerArrayListWithOfs; it starts at 0.
        /// </summary>
        private int m_timeShiftVerCnt;

        public OptionalGYMonitorPlotSurface() : base()
        {
            updateRightMenu();
        }

        public override String getYAxisName()
        {
            return "R-GY scatt-graph";
        }
        public void menuFilter(System.Object sender, System.EventArgs e)
        {

            Form_SetRGYFilter fm = new Form_SetRGYFilter();
            DialogResult dr = fm.ShowDialog();
            // Running-line information is recomputed only when the filter dialog returns OK.
            if (dr == DialogResult.OK)
            {
                WorldSingleton.getInstance().UpdateRunningLineInfomation();
            }
        }
        public void updateRightMenu()
        {
            // The menu is built and replaced on every call, so each setCarStatusArray call
            // installs a new one; the filter item is listed first.
            PlotContextMenu rightMenu = new PlotContextMenu();
            System.Collections.ArrayList alst = new System.Collections.ArrayList();
            PlotContextMenu.PlotShowCoordinatesMenuItem print = new PlotContextMenu.PlotShowCoordinatesMenuItem("グラフを印刷", 0, new EventHandler(menuOnPrint));
            PlotContextMenu.PlotShowCoordinatesMenuItem hozon = new PlotContextMenu.PlotShowCoordinatesMenuItem("画像で保存", 0, new EventHandler(menuOnPictSave));
            PlotContextMenu.PlotShowCoordinatesMenuItem lockmenu = new PlotContextMenu.PlotShowCoordinatesMenuItem("＋ロック/解除", 0, new EventHandler(menuLock));
            PlotContextMenu.PlotShowCoordinatesMenuItem flt = new PlotContextMenu.PlotShowCoordinatesMenuItem("情報フィルタ", 0, new EventHandler(menuFilter));

            alst.Add(flt);
            alst.Add(print);
            alst.Add(hozon);
            alst.Add(lockmenu);
            rightMenu.SetMenuItems(alst);
            RightMenu = rightMenu;

        }
        /// <summary>
        /// graph 配列保存
        /// </summary>
        /// <param name="ary"></param>
        public override void setCarStatusArray(CarStatusArray ary)
        {
            //呼び出しもとに、GraphConvertInfoを蓄えておく配列を登録
            base.setCarStatusArray(ary);

            RGYGraphConverter gc2 = new RGYGraphConverter();

            gc2.setCarStatusArray(ary);

            // One RGYGraphConverter is added per call; _addLinePlot reads the converters by index
            // up to getCarStatusArrayLength.
            m_GraphConverterArray.Add(gc2);

            //サイドメニューに情報を追加
            updateRightMenu();
        }
        override public void removeLinePlot()
        {
            // Both bounds go back to the sentinel before the points and lines are removed; the
            // legend set by _addLinePlot stays.
            m_org = NODEF;
            m_dst = NODEF;
            _removeLinePlot();
        }
        public void _removeLinePlot()
        {
            // NPlot looks for the very plot it is given, so the point series and regression lines
            // kept by _addLinePlot are removed.
            for (int i = 0; i < m_penAry.Count; i++)
            {
                Remove((PointPlot)m_penAry[i], false);
            }
            for (int i = 0; i < m_linePlotAry.Count; i++)
            {
                Remove((LinePlot)m_linePlotAry[i], false);
            }
        }
        /// <summary>
        /// つける
        /// </summary>
        /// <param name="org"></param>
        /// <param name="dst"></param>
        public void setOrgDst(double org, double dst)
        {

            //ペン準備
            for (int i = 0; i < m_penAry.Count; i++)
            {
                // Each entry's type is checked, so the list may hold either plot kind, though
                // _addLinePlot adds only PointPlots to it.
                if (m_penAry[i] is LinePlot)
                {
                    Remove((LinePlot)m_penAry[i], false);
                }

                if (m_penAry[i] is PointPlot)
                {
                    Remove((PointPlot)m_penAry[i], false);
                }

            }
            // The regression lines are removed too; otherwise they would stay beside the rebuilt
            // ones.
            for (int i = 0; i < m_linePlotAry.Count; i++)
            {
                Remove((LinePlot)m_linePlotAry[i], false);
            }

            m_org = org;
            m_dst = dst;
            // This is reset on the shared singleton before _addLinePlot fetches colours with
            // getTrColor.
            WorldSingleton.getInstance().trColorInit();
            _addLinePlot();
            Invalidate();
        }


        public override void addLinePlot()
        {
            m_org = NODEF;
            m_dst = NODEF;
            _addLinePlot();
        }
        public void _addLinePlot()
        {
            // A new legend is made on every rebuild. It is attached outside the bottom-right
            // edges, offset by -10 on each axis and drawn with z-order 10.
            Legend = new Legend();
            Legend.AttachTo(NPlot.PlotSurface2D.XAxisPosition.Bottom, NPlot.PlotSurface2D.YAxisPosition.Right);
            Legend.HorizontalEdgePlacement = Legend.Placement.Outside;
            Legend.VerticalEdgePlacement = Legend.Placement.Outside;

            Legend.XOffset = -10;
            Legend.YOffset = -10;

            this.LegendZOrder = 10;

            int i = 0;

            //ペン準備
            m_penAry = new System.Collections.ArrayList();
            m_linePlotAry = new System.Collections.ArrayList();

            this.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

            //最初の参照不可能項目
            Boolean found = false;

            ///2つ目以降の車両
            for (i = 0; i < this.getCarStatusArrayLength(); i++)
            {
                GraphDataConverter gc = (GraphDataConverter)m_GraphConverterArray[i];

                // A hidden converter is skipped, unless no earlier one was visible and this is the
                // last index; that last series is then drawn, so at least one series and its line
                // appear.
                if (gc.getIsVisible() == false)
                {
                    if (found == true || i < getCarStatusArrayLength() - 1)
                        continue;
                }

                found = true;

                //  ■□■□■□■
                double sa = 0;
                //  □■□■□■□
                double ys = 0;

                // The fit reports the X range of the points it used, and the regression line is
                // drawn only across that range.
                double xmin = 0; double xmax = 0;


                //値へ影響
                PointPlot pp = new PointPlot();
                Color c = WorldSingleton.getInstance().getTrColor(gc.getColor());
                pp.Marker = new Marker(Marker.MarkerType.FilledCircle, 2, c);

                if (m_dst == NODEF && m_org == NODEF)
                {
                    // The fit uses the same whole lists that are plotted.
                    this.getSaisyouJijyouhou(gc.getVals(), gc.getVals2(), out sa, out ys, out xmin, out xmax);

                    pp.AbscissaData = gc.getVals();
                    pp.OrdinateData = gc.getVals2();
                }
                else
                {
                    System.Collections.ArrayList trLst = gc.getTimes();
                    System.Collections.ArrayList xAry = gc.getVals();
                    System.Collections.ArrayList yAry = gc.getVals2();

                    System.Collections.ArrayList xnAry = new System.Collections.ArrayList();
                    System.Collections.ArrayList ynAry = new System.Collections.ArrayList();

                    // An X order of 1 compares the bounds with getMeters values as doubles;
                    // otherwise it compares them with getTimes values as floats. The entries must
                    // be boxed in that type, or the cast throws.
                    if (WorldSingleton.getInstance().getXOrder() == 1)
                    {
                        trLst = gc.getMeters();
                        for (int j = 0; j < xAry.Count; j++)
                        {
                            double tr = (double)trLst[j];
                            // Bounds are inclusive, and the loop stops at the first sample past
                            // m_dst, so the samples must rise in order. With times 0.0, 0.5, 1.0
                            // and 1.5, org 0.5 and dst 1.0, indexes 1 and 2 are kept.
                            if (tr > m_dst)
                            {
                                break;//以降不要
                            }
                            else if (tr < m_org)
                            {
                                //見ないで次に進む
                            }
                            else
                            {
                                xnAry.Add(xAry[j]);
                                ynAry.Add(yAry[j]);
                            }
                        }
                    }
                    else
                    {
                        for (int j = 0; j < xAry.Count; j++)
                        {
                            float tr = (float)trLst[j];
                            if (tr > m_dst)
                            {
                                break;//以降不要
                            }
                            else if (tr < m_org)
                            {
                                //見ないで次に進む
                            }
                            else
                            {
                                xnAry.Add(xAry[j]);
                                ynAry.Add(yAry[j]);
                            }
                        }
                    }

                    // The fit covers only the samples kept inside the window.
                    this.getSaisyouJijyouhou(xnAry, ynAry, out sa, out ys, out xmin, out xmax);

                    pp.AbscissaData = xnAry;
                    pp.OrdinateData = ynAry;

                }
                pp.Label = gc.getName();
                Add(pp);
                m_penAry.Add(pp);

                // A line needs two distinct fitted x values; with no sample in the range xmin and
                // xmax stay 1e9 and 0, and the slope is NaN.
                if (xmin < xmax)
                {
                    //回帰直線を作る HLINE
                    LinePlot ll = new LinePlot();
                    // The line takes the same colour as its points, with a width of 1.5.
                    ll.Pen = new Pen(c,1.5f);
                    System.Collections.ArrayList newlx = new System.Collections.ArrayList();
                    System.Collections.ArrayList newly = new System.Collections.ArrayList();
                    newlx.Add(xmin);
                    // The endpoints lie on y = sa·x + ys at xmin and xmax. With slope 2 and
                    // intercept 0 over x from 1 to 3, the line runs from (1,2) to (3,6).
                    newly.Add(xmin * sa + ys);
                    newlx.Add(xmax);
                    newly.Add(xmax * sa + ys);

                    ll.AbscissaData = newlx;
                    ll.OrdinateData  = newly;
                    // The legend label shows the slope with five decimals and the intercept with
                    // three, as in "GY=2.00000R+0.000". A negative intercept reads "R+-1.500".
                    ll.Label = "GY=" + sa.ToString("0.00000") + "R+" + ys.ToString("0.000");

                    Add(ll);
                    m_linePlotAry.Add(ll);

                }

            }

        }

        /// <summary>
        /// 回帰直線を求める
        /// </summary>
        /// <param name="xary"></param>
        /// <param name="yary"></param>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="xmin"></param>
        /// <param name="xmax"></param>
        private void getSaisyouJijyouhou(System.Collections.ArrayList xary, System.Collections.ArrayList yary, out double a, out double b, out double xmin, out double xmax)
        {
            // xmin starts high and xmax starts at 0, so xmax never falls below 0; with only
            // negative x values, the range ends at 0.
            a = 0;
            b = 0;
            xmin = 1e9;
            xmax = 0;


            double xiyi = 0;
            //Σ(x*yi)
            double xi = 0;
            //Σ(x)
            double yi = 0;
            //Σ(y)
            double xi2 = 0;
            //Σ(xi^2)
            double i = 0;
            //個数


            for (int j = 0; j < xary.Count; j++)
            {
                // Entries must be boxed doubles; the unboxing cast throws for any other type.
                double xx = (double)xary[j];
                double yy = (double)yary[j];
                // A pair where both values are exactly 0 is left out of the sums and of the X
                // range.
                if (xx == 0 && yy == 0)
                {

                }
                else
                {

                    if (xx > xmax)
                    {
                        xmax = xx;
                    }
                    if (xx < xmin)
                    {
                        xmin = xx;
                    }

                    i++;
                    xiyi += xx * yy;
                    xi += xx;
                    yi += yy;
                    xi2 += Math.Pow(xx, 2);
                }
            }
            // Least-squares slope over the n kept points: (nΣxy − ΣxΣy) / (nΣx² − (Σx)²). For
            // (1,2), (2,4) and (3,6): n=3, Σxy=28, Σx=6, Σy=12 and Σx²=14, so a = (84−72)/(42−36)
            // = 2.
            a = (i * xiyi - xi * yi) / (i * xi2 - (Math.Pow((xi), 2)));
            // The intercept uses the same denominator: (14·12 − 28·6)/6 = 0 for that example. With
            // fewer than two kept points, or with all x values equal, both numerator and
            // denominator are 0, and both results are NaN.
            b = (xi2 * yi - xiyi * xi) / (i * xi2 - (Math.Pow((xi), 2)));

        }
        /// <summary>
        /// あるところでの値を落としてリストで返す
        /// </summary>
        /// <param name="targetTime"></param>
        /// <returns></returns>
        public override System.Collections.ArrayList getMarkerArrayList(float targetTime)
        {
            System.Collections.ArrayList lst = new System.Collections.ArrayList();

            // Returns one value per visible converter, in converter order. A float result is kept,
            // a double is narrowed, and anything else, null included, gives 0.
            for (int i = 0; i < m_GraphConverterArray.Count; i++)
            {
                GraphDataConverter gc = (GraphDataConverter)m_GraphConverterArray[i];

                if (gc.getIsVisible() == true)
                {

                    Object o = gc.getValByTime(targetTime);
                    float valFloat = 0;
                    if (o is float)
                    {
                        valFloat = (float)o;
                    }
                    if (o is double)
                    {
                        valFloat = (float)((double)o);
                    }
                    lst.Add(valFloat);
                }
            }

            return lst;
        }
       
        public override System.Collections.ArrayList getMarkerArrayListWithOfs(float targetTime)
        {
            //timestampが変わっているなら先にアップデートしておくとか、なんかやってみた方がはやい
            Boolean reload = false;
            WorldSingleton ws = WorldSingleton.getInstance();
            // When the shared time-shift version has changed, every converter, visible or not,
            // reloads once before sampling. The counter starts at 0, so there is no reload while
            // the version is still 0.
            if (m_timeShiftVerCnt != ws.getTimeShiftVer())
            {
                reload = true;
                m_timeShiftVerCnt = ws.getTimeShiftVer();
            }

            System.Collections.ArrayList lst = new System.Collections.ArrayList();

            for (int i = 0; i < m_GraphConverterArray.Count; i++)
            {
                GraphDataConverter gc = (GraphDataConverter)m_GraphConverterArray[i];
                if (reload == true)
                {
                    gc.updateFromRepository();
                }
                if (gc.getIsVisible() == true)
                {

                    Object o = gc.getValByTime(targetTime);
                    float valFloat = 0;
                    if (o is float)
                    {
                        valFloat = (float)o;
                    }
                    if (o is double)
                    {
                        valFloat = (float)((double)o);
                    }
                    lst.Add(valFloat);
                }
            }

            return lst;
        }
   
        public override System.Collections.ArrayList getMarkerArrayList2WithOfs(float targetTime)
        {
            System.Collections.ArrayList lst = new System.Collections.ArrayList();

            for (int i = 0; i < m_GraphConverterArray.Count; i++)
            {
                GraphDataConverter gc = (GraphDataConverter)m_GraphConverterArray[i];

                if (gc.getIsVisible() == true)
                {

                    // Samples through getValByTime2 and never reloads; results are converted as in
                    // getMarkerArrayList.
                    Object o = gc.getValByTime2(targetTime);
                    float valFloat = 0;
                    if (o is float)
                    {
                        valFloat = (float)o;
                    }
                    if (o is double)
                    {
                        valFloat = (float)((double)o);
                    }
                    lst.Add(valFloat);
                }
            }

            return lst;
        }


        /// <summary>
        /// The override is empty, so mouse-up on this surface runs none of the base handler's code.
        /// </summary>
        protected override void OptionalPlotSurface_MouseUp(object sender, MouseEventArgs e)
        {
            
        }


    }//end of class
}
