/*
 * Drives running-line cursor markers on a plot. On each mouse move, WorldSingleton turns the
 * cursor into a time or a distance, and only a change of that value is passed to its marker
 * update. drawMarkerByTime and drawMarkerByMeter fetch marker points and configure the Marker
 * pool. While the mouse is away from the plot they may recenter the axes on a point. They then
 * draw the crosses, followed by dark red segments from a separate Pecmarker pool. Both pools erase
 * before they draw and forget positions on repaint.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using FensaTo.net;


namespace NPlot.Windows
{
    /// <summary>
    /// ランニングラインのマーカー制御クラス
    /// </summary>
    public class RunningLineInteraction :
        LaplaceLineInteraction
    {

        /// <summary>
        /// 直前のマーカー情報.
        /// ランニングラインの場合float時間値で取得される
        /// </summary>
        private float preMarker;

        /// <summary>
        /// Pecラインマーカー.
        /// </summary>
        private ArrayList m_pecAry = new ArrayList();

        /// <summary>
        /// Both pools are forgotten because the repaint has already removed their reversible lines.
        /// </summary>
        public override void DoPaint(PaintEventArgs pe, int width, int height)
        {
            for (int i = 0; i < m_markerAry.Count; i++)
            {
                Marker marker = (Marker)m_markerAry[i];
                marker.noActive();
            }

            for (int i = 0; i < m_pecAry.Count; i++)
            {
                Marker marker
                    = (Marker)m_pecAry[i];
                marker.noActive();
            }
        }


        public override bool DoMouseMove(MouseEventArgs e, Control ctr, KeyEventArgs lastKeyEventArgs)
        {
            //もしctrlキーが押されていた時にinteractionがfalseなら又グラフを書き直す
            if (WorldSingleton.getInstance().getCtrlKeyStatus() == 1)
            {
                return false;
            }

            m_ps = ((PlotSurface2D)ctr).Inner;
            m_clip = ctr.RectangleToScreen(
                 new System.Drawing.Rectangle(
                 m_ps.PlotAreaBoundingBoxCache.X,
                 m_ps.PlotAreaBoundingBoxCache.Y,
                 m_ps.PlotAreaBoundingBoxCache.Width,
                 m_ps.PlotAreaBoundingBoxCache.Height
                 ));

            m_ctr = ctr;

            // X order 0 maps the cursor to a time; any other value maps it to a distance.
            if (WorldSingleton.getInstance().getXOrder() == 0)
            {
                float nowMarker = WorldSingleton.getInstance().getRunningLineMarkerTime(e);
                // preMarker starts at 0 and is exactly compared, so a move that maps to the same
                // value, including a first value of 0, triggers no update.
                if (nowMarker != preMarker)
                {
                    WorldSingleton.getInstance().updatePlotSurfaceMarkerByTime(nowMarker);
                }
                preMarker = nowMarker;
            }
            else
            {
                float nowMarker = WorldSingleton.getInstance().getRunningLineMarkerMeter(e);
                if (nowMarker != preMarker)
                {
                    WorldSingleton.getInstance().updatePlotSurfaceMarkerByMeter(nowMarker);
                }
                preMarker = nowMarker;
            }

            // View status 2 forces a synchronous repaint after every move.
            if (WorldSingleton.getInstance().getRunningLineViewStatus() == 2)
            {
                m_ctr.Refresh();
            }

            // Focus is set only after the update call, so a check of m_forcus during that call
            // still sees the false left by leaving the plot.
            m_forcus = true;
            return false;
        }

        /// <summary>
        /// マーカーの描画を更新する
        /// </summary>
        /// <param name="meter">メーター</param>
        public override void drawMarkerByMeter(
           float meter
       )
        {

            // A distance below the data's minimum returns early, leaving the markers already on
            // screen as they are.
            if (
                meter < WorldSingleton.getInstance().getCarStatusArrayMinMeter()
                )
            {
                return;
            }

            // Each marker takes its color, angle and speed from the point with the same index, and
            // its mode from the world setting.
            ArrayList aAry = WorldSingleton.getInstance().getRunningLineMarkerArrayListByMeter(meter);
            setMarkerNum(aAry.Count);

            for (int i = 0; i < aAry.Count; i++)
            {
                ((Marker)m_markerAry[i]).setColor(((TimePointF)aAry[i]).getColor());
                //モードはクエリの条件でオーバーライドされる
                ((Marker)m_markerAry[i]).setMode(WorldSingleton.getInstance().getRunningLineMarkerDrawMode());
                ((Marker)m_markerAry[i]).setDeg(((TimePointF)aAry[i]).getDeg());
                ((Marker)m_markerAry[i]).setSpd(((TimePointF)aAry[i]).getSpd());
            }

            // With no points the center stays a default point at (0, 0), which the range checks
            // below then use.
            TimePointF center = new TimePointF();
            if (aAry.Count > 0)
            {
                center = (TimePointF)aAry[0];
            }

            // m_ps is used without a null check, so setPlotSurface or a mouse event must have run
            // first.
            Axis axis = m_ps.XAxis1;
            if (axis == null)
            {
                return;
            }
            double coord = center.getX();
            double marge;
            // The range is shifted to center the point, keeping its width: WorldMin 0, WorldMax
            // 100 and coord 130 give 80..180. This happens only when the point is outside the
            // range and the mouse is off the plot.
            if (coord < axis.WorldMin || coord > axis.WorldMax)
            {
                //一旦中心におさめる
                if (m_forcus == false)
                {
                    marge = axis.WorldMax - axis.WorldMin;
                    axis.WorldMin = coord - marge * 0.5;
                    axis.WorldMax = coord + marge * 0.5;
                    m_ctr.Invalidate();
                }
            }
            // YAxis1 is used without a null check.
            axis = m_ps.YAxis1;
            coord = center.getY();
            if (coord < axis.WorldMin || coord > axis.WorldMax)
            {
                //一旦中心におさめる
                if (m_forcus == false)
                {
                    marge = axis.WorldMax - axis.WorldMin;
                    axis.WorldMin = coord - marge * 0.5;
                    axis.WorldMax = coord + marge * 0.5;
                    m_ctr.Invalidate();
                }
            }

            // Rotated markers always cause a full redraw of the control.
            if (m_markerAry.Count > 0)
            {
                if (((Marker)m_markerAry[0]).getMode() == Marker.MODE_RUNNINGLINE_ROTATE)
                {
                    m_ctr.Invalidate();
                }
            }


            ArrayList aryAryOrg = new ArrayList();
            ArrayList aryAryDst = new ArrayList();
 
            // The two lists are filled in pairs: entry i of each gives the start and end of
            // segment i.
            WorldSingleton.getInstance().getPecLineMarkerArrayList(
                ref aryAryOrg,
                ref aryAryDst
                );
            // Both pools are sized before any drawing, because the draw methods index them by
            // point position.
            setPecNum(aryAryOrg.Count);
            drawMarker(aAry);
            drawPec(aryAryOrg, aryAryDst);
        }



        /// <summary>
        /// マーカーの描画を更新する
        /// </summary>
        /// <param name="time">時間</param>
        public override void drawMarkerByTime(
           float time
       )
        {

            if (
                time < WorldSingleton.getInstance().getCarStatusArrayMinTime()
                )
            {
                return;
            }

            ArrayList aAry = WorldSingleton.getInstance().getRunningLineMarkerArrayList(time);
            setMarkerNum(aAry.Count);

            for (int i = 0; i < aAry.Count; i++)
            {
                ((Marker)m_markerAry[i]).setColor(((TimePointF)aAry[i]).getColor());
                //モードはクエリの条件でオーバーライドされる
                ((Marker)m_markerAry[i]).setMode(WorldSingleton.getInstance().getRunningLineMarkerDrawMode());
                ((Marker)m_markerAry[i]).setDeg(((TimePointF)aAry[i]).getDeg());
                ((Marker)m_markerAry[i]).setSpd(((TimePointF)aAry[i]).getSpd());
            }

            TimePointF center = new TimePointF();
            if (aAry.Count > 0)
            {
                // The center becomes the first visible point, or the last point if none is
                // visible.
                for (int i = 0; i < aAry.Count; i++)
                {
                    center = (TimePointF)aAry[i];
                    if (center.getIsVisible())
                    {
                        break;
                    }
                }
            }

            Axis axis = m_ps.XAxis1;
            if (axis == null)
            {
                return;
            }
            double coord = center.getX();
            double marge;
            // Unlike the distance version, this recenters both axes whenever the mouse is off the
            // plot, even when the point is already in range, and does not invalidate. For example,
            // 10..30 with coord 50 becomes 40..60.
            if (m_forcus == false)
            {
                marge = axis.WorldMax - axis.WorldMin;
                axis.WorldMin = coord - marge * 0.5;
                axis.WorldMax = coord + marge * 0.5;

                axis = m_ps.YAxis1;
                coord = center.getY();
                marge = axis.WorldMax - axis.WorldMin;
                axis.WorldMin = coord - marge * 0.5;
                axis.WorldMax = coord + marge * 0.5;
            }

            ArrayList aryAryOrg = new ArrayList();
            ArrayList aryAryDst = new ArrayList();

            WorldSingleton.getInstance().getPecLineMarkerArrayList(
                ref aryAryOrg,
                ref aryAryDst
                );
            setPecNum(aryAryOrg.Count);
            drawMarker(aAry);
            drawPec(aryAryOrg, aryAryDst);

        }

        /// <summary>
        /// The segment pool only grows, and each new entry is dark red.
        /// </summary>
        protected void setPecNum(int i)
        {
            for (int j = m_pecAry.Count; j < i; j++)
            {
                Pecmarker mkmark
                    = new Pecmarker();
                mkmark.setColor(Color.DarkRed);
                m_pecAry.Add(mkmark);
            }

        }

        protected virtual void drawPec(
            ArrayList coordinatesOrg,
            ArrayList coordinatesDst
            )
        {
            WorldSingleton wld = WorldSingleton.getInstance();

            // coordinatesDst must hold at least as many entries as coordinatesOrg.
            for (int i = 0; i < coordinatesOrg.Count; i++)
            {

                PointF org = (PointF)coordinatesOrg[i];
                PointF dst = (PointF)coordinatesDst[i];
                // World coordinates become client pixels, and the int casts below drop any
                // fractional part.
                org = wld.getRunningLineWorldToPhysical(org.X, org.Y);
                dst = wld.getRunningLineWorldToPhysical(dst.X, dst.Y);

                Point orgp = new Point((int)org.X, (int)org.Y);
                Point dstp = new Point((int)dst.X, (int)dst.Y);
                drawPec(orgp, dstp, (Pecmarker)m_pecAry[i]);
            }
        }

        protected virtual void drawPec(
            Point pOrg,
            Point pDst,
            Pecmarker pec
            )
        {

            if (m_ps == null)
            {
                WorldSingleton.debug_warning("m_ps is null");
                return;
            }

            // Only the start point is tested against the plot area; the end is just clamped later
            // by Pecmarker.draw.
            if (
                 pOrg.X > m_ps.PlotAreaBoundingBoxCache.Left &&
                 pOrg.X < m_ps.PlotAreaBoundingBoxCache.Right - 1 &&
                 pOrg.Y > m_ps.PlotAreaBoundingBoxCache.Top &&
                 pOrg.Y < m_ps.PlotAreaBoundingBoxCache.Bottom
                 )
            {
                if (m_ps.PhysicalXAxis1Cache != null)
                {
                    // Both ends are converted to screen coordinates because the reversible lines
                    // are drawn on the screen.
                    Point from2 = m_ctr.PointToScreen(
                        new Point(pOrg.X, pOrg.Y)
                    );

                    Point to = m_ctr.PointToScreen(
                        new Point(pDst.X, pDst.Y)
                    );

                    // The old segment is erased first, so a segment redrawn at the same ends is
                    // not wiped out.
                    pec.drawIfPrevEnable(m_clip);

                    if (from2.X < m_clip.Right &&
                      from2.X > m_clip.Left)
                    {
                        pec.draw(from2, to, m_clip);
                    }
                    else
                    {
                        pec.noActive();
                    }
                }
            }
            else
            {
                pec.drawIfPrevEnable(m_clip);
                pec.noActive();
            }
        }

        //プライベート関数


        /// <summary>
        /// マーカーを非アクティブ化
        /// </summary>
        private void leaveMarker()
        {
            for (int i = 0; i < m_markerAry.Count; i++)
            {
                Marker marker = (Marker)m_markerAry[i];
                marker.drawIfPrevEnable(m_clip);
                marker.noActive();
            }
            for (int i = 0; i < m_pecAry.Count; i++)
            {
                Marker marker
                    = (Marker)m_pecAry[i];
                marker.drawIfPrevEnable(m_clip);
                marker.noActive();
            }
        }


    }
}
