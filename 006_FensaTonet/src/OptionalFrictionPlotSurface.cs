/*
 * Draws a friction-circle scatter with one point series per car-status array, using each
 * converter's getVals as X and getVals2 as Y, optionally limited to a time or distance window.
 * setOrgDst removes the current series, stores the window and rebuilds the series. addLinePlot
 * rebuilds with no window, and removeLinePlot clears the window and every plot. Cross markers, one
 * per visible converter, are created once and then moved in place by updateMarkerPlot, while the
 * getMarker methods sample each visible converter at a given time.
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
    public class OptionalFrictionPlotSurface : OptionalPlotSurface
    {

        /// <summary>
        /// Sentinel for an unset window bound; the full data is plotted only while both m_org and
        /// m_dst hold it.
        /// </summary>
        private const double NODEF = -999999;
        private double m_org = NODEF;
        private double m_dst = NODEF;
        /// <summary>
        /// Holds the PointPlot series added by the latest _addLinePlot. _addLinePlot replaces this
        /// list without taking the old entries off the surface, so they must be removed first.
        /// </summary>
        private System.Collections.ArrayList m_penAry = new System.Collections.ArrayList();
        /// <summary>
        /// Cross markers, each holding a single point; while this list is non-empty, _addLinePlot
        /// makes no new markers.
        /// </summary>
        private System.Collections.ArrayList markerLinePlotAry = new System.Collections.ArrayList();
        /// <summary>
        /// Last time-shift version seen by getMarkerArrayListWithOfs; it starts at 0.
        /// </summary>
        private int m_timeShiftVerCnt;

        public OptionalFrictionPlotSurface() : base()
        {
            updateRightMenu();
        }

        public override String getYAxisName()
        {
            return "Friction Circle";
        }
        public void updateRightMenu()
        {
            // The menu is built only once: the constructor builds it, and the later call from
            // setCarStatusArray finds it set and does nothing.
            if (RightMenu == null)
            {
                PlotContextMenu rightMenu = new PlotContextMenu();
                System.Collections.ArrayList alst = new System.Collections.ArrayList();
                PlotContextMenu.PlotShowCoordinatesMenuItem print = new PlotContextMenu.PlotShowCoordinatesMenuItem("グラフを印刷", 0, new EventHandler(menuOnPrint));
                PlotContextMenu.PlotShowCoordinatesMenuItem hozon = new PlotContextMenu.PlotShowCoordinatesMenuItem("画像で保存", 0, new EventHandler(menuOnPictSave));
                PlotContextMenu.PlotShowCoordinatesMenuItem lockmenu = new PlotContextMenu.PlotShowCoordinatesMenuItem("＋ロック/解除", 0, new EventHandler(menuLock));
                alst.Add(print);
                alst.Add(hozon);
                alst.Add(lockmenu);
                rightMenu.SetMenuItems(alst);
                RightMenu = rightMenu;
            }
        }
        /// <summary>
        /// graph 配列保存
        /// </summary>
        /// <param name="ary"></param>
        public override void setCarStatusArray(CarStatusArray ary)
        {
            //呼び出しもとに、GraphConvertInfoを蓄えておく配列を登録
            base.setCarStatusArray(ary);

            // One converter is appended per call; _addLinePlot later reads the converters by index
            // up to getCarStatusArrayLength.
            FrictionCircleGraphConverter gc2 = new FrictionCircleGraphConverter();
            gc2.setCarStatusArray(ary);
            m_GraphConverterArray.Add(gc2);


            //サイドメニューに情報を追加
            updateRightMenu();
        }
        override public void removeLinePlot()
        {
            // Both bounds go back to the sentinel, so the next rebuild plots the full data.
            m_org = NODEF;
            m_dst = NODEF;
            _removeLinePlot();

            //　ロックしているとき
            if (markerLinePlotAry.Count > 0)
            {
                for (int i = 0; i < markerLinePlotAry.Count; i++)
                {
                    PointPlot pp = (PointPlot)markerLinePlotAry[i];
                    Remove(pp, false);
                    System.Collections.ArrayList xAry = (System.Collections.ArrayList)pp.AbscissaData;
                    System.Collections.ArrayList yAry = (System.Collections.ArrayList)pp.OrdinateData;
                    // Each removed marker's single point goes back to (0,0). Clearing the list
                    // below makes the next _addLinePlot create new markers for the converters
                    // visible at that time.
                    xAry[0] = 0;
                    yAry[0] = 0;
                }
                markerLinePlotAry.Clear();
            }


        }
         public void _removeLinePlot()

        {
            // NPlot looks for the very plot it is given, so the series kept by _addLinePlot are
            // removed.
            for (int i = 0; i < m_penAry.Count; i++)
            {
                Remove((PointPlot)m_penAry[i], false);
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
                // Only the series are removed. The markers stay on the surface, and because
                // markerLinePlotAry is non-empty, _addLinePlot will not add them again.
                Remove((PointPlot)m_penAry[i], false);
            }
            m_org = org;
            m_dst = dst;
            // This is reset on the shared singleton before _addLinePlot fetches each converter's
            // colour through getTrColor.
            WorldSingleton.getInstance().trColorInit();
            _addLinePlot();
            // Forces a repaint so the new window shows at once.
            Invalidate();
        }

        public void updateMarkerPlot(System.Collections.ArrayList aryx, System.Collections.ArrayList aryy)
        {
            // aryx[i] and aryy[i] must be boxed floats, and aryy must be at least as long as aryx;
            // the casts throw otherwise.
            for (int i = 0; i < aryx.Count; i++)
            {
                float fx = (float)aryx[i];
                float fy = (float)aryy[i];

                for (int j = 0; j < markerLinePlotAry.Count; j++)
                {
                    // The pair at index i goes to the marker at index i, so the lists follow the
                    // order the markers were created in. When any marker exists, i must be below
                    // markerLinePlotAry.Count; with no markers, the inner loop never runs.
                    PointPlot pp = (PointPlot)markerLinePlotAry[i];
                    System.Collections.ArrayList xAry = (System.Collections.ArrayList)pp.AbscissaData;
                    System.Collections.ArrayList yAry = (System.Collections.ArrayList)pp.OrdinateData;
                    // Writing into the marker's own lists moves it without re-adding the plot;
                    // this method does not call Invalidate.
                    xAry[0] = fx;
                    yAry[0] = fy;


                }
            }


        }

        public override void addLinePlot()
        {
            // Both bounds go to the sentinel, so every sample is plotted.
            m_org = NODEF;
            m_dst = NODEF;
            _addLinePlot();

        }
        public void _addLinePlot()
        {
            int i = 0;

            //ペン準備
            m_penAry = new System.Collections.ArrayList();

            this.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

            //最初の参照不可能項目
            Boolean found = false;
            // Markers are made only when none exist: one black Cross2 of size 15 per visible
            // converter, each starting at (0,0) and added to the surface. Both inner loops run
            // exactly once.
            if (markerLinePlotAry.Count == 0)
            {
                for (i = 0; i < this.getCarStatusArrayLength(); i++)
                {
                    GraphDataConverter gc = (GraphDataConverter)m_GraphConverterArray[i];
                    if (gc.getIsVisible() == true)
                    {
                        for (int kitem = 0; kitem < 1; kitem++)
                        {
                            PointPlot crossMarker = new PointPlot();
                            crossMarker.Marker = new Marker(Marker.MarkerType.Cross2, 15, Color.Black);
                            markerLinePlotAry.Add(crossMarker);
                            System.Collections.ArrayList xAry = new System.Collections.ArrayList();
                            System.Collections.ArrayList yAry = new System.Collections.ArrayList();

                            for (int j = 0; j < 1; j++)
                            {
                                xAry.Add(0);
                                yAry.Add(0);

                            }

                            crossMarker.AbscissaData = xAry;
                            crossMarker.OrdinateData = yAry;
                            Add(crossMarker);
                        }
                    }
                }

            }
            i = 0;
            ///2つ目以降の車両
            for (i = 0; i < this.getCarStatusArrayLength(); i++)
            {
                GraphDataConverter gc = (GraphDataConverter)m_GraphConverterArray[i];

                if (gc.getIsVisible() == false)
                {
                    // A hidden converter is skipped, except that the last one is drawn anyway when
                    // no earlier converter was visible, so at least one series appears. With three
                    // hidden converters, indexes 0 and 1 are skipped and index 2 is drawn. If
                    // index 1 is visible, index 2 is skipped.
                    if (found == true || i < getCarStatusArrayLength() - 1)
                        continue;
                }

                found = true;

                //値へ影響
                PointPlot pp = new PointPlot();
                Color c = WorldSingleton.getInstance().getTrColor(gc.getColor());
                pp.Marker = new Marker(Marker.MarkerType.FilledCircle, 2, c);

                if (m_dst == NODEF && m_org == NODEF)
                {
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

                    // An X order of 1 selects distance, and bounds are compared with getMeters
                    // values as doubles; otherwise they are compared with getTimes values as
                    // floats. The entries must be boxed in that type, or the cast throws.
                    if (WorldSingleton.getInstance().getXOrder() == 1)
                    {
                        trLst = gc.getMeters();
                        for (int j = 0; j < xAry.Count; j++)
                        {
                            double tr = (double)trLst[j];
                            // Bounds are inclusive, and the loop stops at the first sample past
                            // m_dst, so the samples must rise in order. With times 0.0, 0.5, 1.0
                            // and 1.5, org 0.5 and dst 1.0, indexes 1 and 2 are kept and the loop
                            // stops at 1.5.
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
                    pp.AbscissaData = xnAry;
                    pp.OrdinateData = ynAry;

                }
                pp.Label = gc.getName();
                Add(pp);

                // Tracked so that _removeLinePlot and setOrgDst can take this series off the
                // surface again.
                m_penAry.Add(pp);
            }
        }


        /// <summary>
        /// あるところでの値を落としてリストで返す
        /// </summary>
        /// <param name="targetTime"></param>
        /// <returns></returns>
        public override System.Collections.ArrayList getMarkerArrayList(float targetTime)
        {
            System.Collections.ArrayList lst = new System.Collections.ArrayList();


            // Returns one value per visible converter, in converter order, sampled at targetTime.
            for (int i = 0; i < m_GraphConverterArray.Count; i++)
            {
                GraphDataConverter gc = (GraphDataConverter)m_GraphConverterArray[i];
                if (gc.getIsVisible() == true)
                {
                    // A float result is kept, a double is narrowed to float, and anything else,
                    // null included, yields 0.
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
            // When the shared time-shift version has changed since the last call, every converter,
            // visible or not, reloads once before sampling. The counter starts at 0, so no reload
            // happens while the version is still 0.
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
        /// <summary>
        /// 1つ目の車両のふりをする
        /// </summary>
        /// <param name="targetTime"></param>
        /// <returns></returns>
        public override System.Collections.ArrayList getMarkerArrayList2WithOfs(float targetTime)
        {

            System.Collections.ArrayList lst = new System.Collections.ArrayList();


            for (int i = 0; i < m_GraphConverterArray.Count; i++)
            {
                GraphDataConverter gc = (GraphDataConverter)m_GraphConverterArray[i];
                if (gc.getIsVisible() == true)
                {
                    // Samples through getValByTime2 and never reloads; results are converted the
                    // same way as in getMarkerArrayList.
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
