/*
 * Links a speed graph to a shared cursor held in WorldSingleton. DoMouseMove captures the plot
 * surface and control, then turns the mouse position into a time or a distance depending on
 * getXOrder. It pushes that value to the singleton, which calls back into drawMarkerByTime or
 * drawMarkerByMeter. Those methods store the position and call the _update helpers. A helper
 * scrolls the X window when the position leaves it, unless m_forcus is set, and reads the values
 * at the position. It writes them to the status bar and moves the Y window when the values'
 * midpoint falls outside it. drawMarker maps each value to pixels with the stored time or
 * distance.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Drawing;

namespace NPlot.Windows
{
    public class SpeedGraphInteraction : LaplaceLineInteraction
    {
        private float m_time;
        private float m_meter;

        public override bool DoMouseMove(MouseEventArgs e, Control ctr, KeyEventArgs lastKeyEventArgs)
        {
           

            // While the control mode is GPS reporting, mouse movement changes nothing.
            if (FensaTo.net.WorldSingleton.getInstance().getCtrlKeyStatus() == (int)FensaTo.net.WorldSingleton.CtrlModeIndex.GPS_REPORTING)
            {

                return false;
            }

            m_ps = ((PlotSurface2D)ctr).Inner;
            // The plot area's bounding box, turned into screen coordinates.
            m_clip = ctr.RectangleToScreen(new Rectangle(
               m_ps.PlotAreaBoundingBoxCache.X,
               m_ps.PlotAreaBoundingBoxCache.Y,
               m_ps.PlotAreaBoundingBoxCache.Width,
               m_ps.PlotAreaBoundingBoxCache.Height));
            m_ctr = ctr;

            FensaTo.net.OptionalPlotSurface pl = (FensaTo.net.OptionalPlotSurface)m_ctr;

            // X order 0 means the X axis is time; any other value means distance. drawMarker makes
            // the same choice.
            if (FensaTo.net.WorldSingleton.getInstance().getXOrder() == 0)
            {
                float time = 0;
                time = pl.getMarkerByTime(e);
                FensaTo.net.WorldSingleton.getInstance().updatePlotSurfaceMarkerByTime(time);

            }
            else
            {
                float meter = 0;
                // In distance order, the same mouse-to-world conversion is read as a distance.
                meter = pl.getMarkerByTime(e);
                FensaTo.net.WorldSingleton.getInstance().updatePlotSurfaceMarkerByMeter(meter);

            }

            // With this set, the _update helpers do not scroll the X axis automatically, so the
            // view stays put while the user points at it.
            this.m_forcus = true;
            return false;
        }

        #region リアクションから呼び出される各種メソッド
        public void setXRange(double org, double dist)
        {

            Axis axis = m_ps.XAxis1;
            if (axis == null)
            {
                return;
            }

            axis.WorldMin = org;
            axis.WorldMax = dist;

            m_ctr.Invalidate();
        }



        public override void drawMarkerByMeter(float meter)
        {
            m_meter = meter;
            Axis axis = m_ps.XAxis1;
            if (axis == null)
            {

                return;
            }

            ArrayList coordinates = _updateMarkerByMeter(meter, ref axis); //ユーザ操作による表示範囲移動 と TimeAxisの移動
            // Only the marker count changes here; drawMarker places the markers using m_meter
            // stored above.
            setMarkerNum(coordinates.Count);
        }

        private ArrayList _updateMarkerByMeter(float meter, ref Axis axis)
        {
            Axis axis_x = m_ps.XAxis1;
            if (axis_x == null)
            {

                return null;
            }

            // Scrolling happens only when the position lies outside the current window; inside it,
            // the view stays still.
            if (meter < axis.WorldMin || meter > axis.WorldMax)
            {
                if (this.m_forcus == false)
                {
                    // 絶対時間での移動
                    double alen = axis.WorldMax - axis.WorldMin;

                    if (alen < 0)
                        alen = alen * -1;

                    // The window keeps its width and puts the position 40% of the way in. For
                    // example, the window 100..200 with meter 250 becomes 210..310.
                    axis.WorldMin = meter - alen * 0.4;
                    axis.WorldMax = meter + alen * 0.6;

              
                    // Past the data's largest distance, the window ends at that largest distance.
                    // With a maximum of 280, the example above becomes 180..280.
                    if (axis.WorldMax > FensaTo.net.WorldSingleton.getInstance().getCarStatusArrayMaxMeter())
                    {
                        axis.WorldMin = FensaTo.net.WorldSingleton.getInstance().getCarStatusArrayMaxMeter() - alen;
                        axis.WorldMax = FensaTo.net.WorldSingleton.getInstance().getCarStatusArrayMaxMeter();
                    }


                    // Before the smallest distance, the window starts at 0 rather than at that
                    // minimum, keeping its width.
                    if (axis.WorldMin < FensaTo.net.WorldSingleton.getInstance().getCarStatusArrayMinMeter())
                    {
                        axis.WorldMin = 0;
                        axis.WorldMax = alen;
                    }


 
                    m_ctr.Invalidate();
                }
            }



            FensaTo.net.OptionalPlotSurface pl = (FensaTo.net.OptionalPlotSurface)m_ctr;

            ArrayList ary = pl.getMarkerArrayListByMeter(meter);



            #region  メッセージの更新＆Ｙ座標内にマーカーを表示するための Ｙ軸移動処理

            string msg = "";

            // min_val starts high and max_val at zero, so the values can lower and raise them.
            // Their midpoint drives the Y axis move below.
            float min_val = 100000000000;
            float max_val = 0;

            float fol = 0;
            float valm = 0;

            int loopmax = ary.Count;

            for (int i = 0; i < loopmax; i++)
            {
                fol = (float)ary[i];

                if (fol < min_val)
                {
                    min_val = fol;
                }
                if (fol > max_val)
                {
                    max_val = fol;
                }
        

                // Each value is written with two decimals, followed by the Y axis name and a
                // space.
                msg += fol.ToString("0.00") + pl.getYAxisName() + " "; 
            }



            if (msg.Length > 0)
            {
                FensaTo.net.WorldSingleton.appendStatusBarMsg(msg);
                // Only the last value in the loop goes into the CSV field, under the Y axis name
                // as its title.
                FensaTo.net.WorldSingleton.appendStatusBarMsgForCsv(fol.ToString("0.00"));
                FensaTo.net.WorldSingleton.appendStatusBarMsgForCsvTitle(pl.getYAxisName());
            }

         

            // For example, values 20 and 40 give a midpoint of 30.
            valm = (max_val + min_val) / 2;


            axis = m_ps.YAxis1;

            if (valm < axis.WorldMin || valm > axis.WorldMax)
            {

                {
                    double alen = axis.WorldMax - axis.WorldMin;

                    // The window widens to 1.5 times the values' span only when it is narrower
                    // than that span. For example, span 50 and width 30 give 75.
                    if (alen < (max_val - min_val))
                    {
                        alen = (max_val - min_val) * 1.5;
                    }

                    if (alen < 0)
                        alen = alen * -1;

                    // The window is centred on the midpoint, then its lower bound is set to 0. For
                    // example, midpoint 30 and width 75 give -7.5..67.5, which ends as 0..67.5.
                    axis.WorldMin = valm - alen * 0.5;
                    axis.WorldMax = valm + alen * 0.5;

                    axis.WorldMin = 0;


                    m_ctr.Invalidate();
                }
            }
            #endregion

     

            return ary;
        }

        public override void drawMarkerByTime(float time)
        {
            m_time = time;
            Axis axis = m_ps.XAxis1;
            if (axis == null)
            {

                return;
            }

            ArrayList coordinates = _updateMarkerByTime(time, ref axis); //ユーザ操作による表示範囲移動 と TimeAxisの移動
            setMarkerNum(coordinates.Count);
        }

        /// <summary>
        /// Runs the same scrolling and status bar update as drawMarkerByTime, but leaves the marker
        /// count unchanged.
        /// </summary>
        public void updateMarkerByTime(float time)
        {
            m_time = time;
            Axis axis = m_ps.XAxis1;
            if (axis == null)
            {

                return;
            }

            _updateMarkerByTime(time, ref axis);
        }

        private ArrayList _updateMarkerByTime(float time, ref Axis axis)
        {
            Axis axis_x = m_ps.XAxis1;
            if (axis_x == null)
            {

                return null;
            }

            if (time < axis.WorldMin || time > axis.WorldMax)
            {
                if (this.m_forcus == false)
                {
                    // 絶対時間での移動
                    double alen = axis.WorldMax - axis.WorldMin;

                    if (alen < 0)
                        alen = alen * -1;

                    // Same 40/60 placement as the distance path, using the time limits from the
                    // singleton.
                    axis.WorldMin = time - alen * 0.4;
                    axis.WorldMax = time + alen * 0.6;



                    if (axis.WorldMax > FensaTo.net.WorldSingleton.getInstance().getCarStatusArrayMaxTime())
                    {
                        axis.WorldMin = FensaTo.net.WorldSingleton.getInstance().getCarStatusArrayMaxTime() - alen;
                        axis.WorldMax = FensaTo.net.WorldSingleton.getInstance().getCarStatusArrayMaxTime();
                    }


                    if (axis.WorldMin < FensaTo.net.WorldSingleton.getInstance().getCarStatusArrayMinTime())
                    {
                        axis.WorldMin = 0;
                        axis.WorldMax = alen;
                    }


                    // Only the time path reports the new X window back to the singleton.
                    FensaTo.net.WorldSingleton.getInstance().setSpeedGraphAxisMinMax(axis.WorldMin, axis.WorldMax);
                    m_ctr.Invalidate();
                }
            }

            FensaTo.net.OptionalPlotSurface pl = (FensaTo.net.OptionalPlotSurface)m_ctr;

            // Values are read by time here, not by distance.
            ArrayList ary = pl.getMarkerArrayList(time);

            #region  メッセージの更新＆Ｙ座標内にマーカーを表示するための Ｙ軸移動処理

            string msg = "";

            // Here the starting minimum is 99999, not the larger seed used in the distance path.
            float min_val = 99999;
            float max_val = 0;

            float fol = 0;
            float valm = 0;

            int loopmax = ary.Count;

            for (int i = 0; i < loopmax; i++)
            {
                fol = (float)ary[i];

                if (fol < min_val)
                {
                    min_val = fol;
                }
                if (fol > max_val)
                {
                    max_val = fol;
                }

                msg += fol.ToString("0.00") + pl.getYAxisName() + " "; 
            }

            {
            
                
                
                if (msg.Length > 0)
                {
                    FensaTo.net.WorldSingleton.appendStatusBarMsg(msg);
                    FensaTo.net.WorldSingleton.appendStatusBarMsgForCsv(fol.ToString("0.00"));
                    FensaTo.net.WorldSingleton.appendStatusBarMsgForCsvTitle(pl.getYAxisName());
                }
            }

            valm = (max_val + min_val) / 2;


            axis = m_ps.YAxis1;

            if (valm < axis.WorldMin || valm > axis.WorldMax)
            {

                {
                    double alen = axis.WorldMax - axis.WorldMin;

                    if (alen < (max_val - min_val))
                    {
                        alen = (max_val - min_val) * 1.5;
                    }

                    if (alen < 0)
                        alen = alen * -1;

                    // Same centring as the distance path: the window is centred on the midpoint,
                    // then its lower bound is set to 0.
                    axis.WorldMin = valm - alen * 0.5;
                    axis.WorldMax = valm + alen * 0.5;

                    axis.WorldMin = 0;


                    m_ctr.Invalidate();
                }
            }
            #endregion

                  

            return ary;
        }
        #endregion

        #region 表示関連（PlotSurface との関りの深いもの）

        protected override void drawMarker(ArrayList coordinates)
        {
            FensaTo.net.WorldSingleton.getInstance();

            for (int i = 0; i < coordinates.Count; i++)
            {
                // Each entry is unboxed as a float, so the list must hold float values.
                float fol = (float)coordinates[i];         

                FensaTo.net.OptionalPlotSurface pl = (FensaTo.net.OptionalPlotSurface)m_ctr;

                       PointF point;
                       if (FensaTo.net.WorldSingleton.getInstance().getXOrder() == 0)
                       {
                           point = pl.getWorldToPhysical(m_time, fol);
                           
                       }else{
                           point = pl.getWorldToPhysical(m_meter, fol);      
                       }


                // Marker i comes from m_markerAry, which depends on setMarkerNum having sized it
                // to at least the number of coordinates.
                drawMarker((Int32)point.X, (Int32)point.Y, (Marker)this.m_markerAry[i]);
            }
        }
        #endregion
    }


}
