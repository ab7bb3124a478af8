/*
 * Shows markers on a scatter plot for a shared position given as a time or a distance, and ignores
 * mouse movement. drawMarkerByTime and drawMarkerByMeter get two lists from the
 * OptionalPlotSurface. Their _update helpers return the first list and keep the second in m_xAry.
 * setMarkerNum sizes the markers to the first list. drawMarker then passes both lists to an
 * OptionalFrictionPlotSurface. The helper must run before drawMarker so that m_xAry matches the
 * position.
 */
using System;
using System.Windows.Forms;
using System.Collections;

namespace NPlot.Windows
{
    public class ScatterGraphInteraction : LaplaceLineInteraction
    {
        private float m_time;
        private ArrayList m_xAry;

        public override bool DoMouseMove(MouseEventArgs e, Control ctr, KeyEventArgs lastKeyEventArgs)
        {

            // Neither m_ps nor m_ctr is captured here, so the marker methods rely on values the
            // base class already holds.
            return false;
        }

        #region リアクションから呼び出される各種メソッド
        /// <summary>
        /// Sets the visible X window directly, with no clamping, and repaints the control.
        /// </summary>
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

        #region リアルタイム以外のインタラクション

        public override void drawMarkerByTime(float time)
        {
            // The time is stored even when the method returns early below.
            m_time = time;

            if (m_ps == null)
            {

                return;
            }

            Axis axis = m_ps.XAxis1;
            if (axis == null)
            {

                return;
            }


            // The axis was checked just above, so the helper's null return is not reached from
            // here.
            ArrayList coordinates = _updateMarkerByTime(time, ref axis);

            setMarkerNum(coordinates.Count);
            drawMarker(coordinates);
        }

        public override void drawMarkerByMeter(float meter)
        {
            /*
            コントロールのバージョン違いで管理されているプロパティに適切に接続されないことが多いので
            毎回コントロールのポインタを使用するように作ったが、
            ポインタに順序があるとは思えないので、（プロパティの取得取得の問題がなければメソッドの中に整理できる）
            別途最後に表示更新を行うメソッドを用意することにした。
            */

            if (m_ps == null)
            {

                return;
            }

            Axis axis = m_ps.XAxis1;
            if (axis == null)
            {

                return;
            }



            ArrayList coordinates = _updateMarkerByMeter(meter, ref axis);

            setMarkerNum(coordinates.Count);

            drawMarker(coordinates);

        }


        private ArrayList _updateMarkerByMeter(float meter, ref Axis axis)
        {
            Axis axis_x = m_ps.XAxis1;
            if (axis_x == null)
            {

                return null;
            }


            // This cast throws if the control is not an OptionalPlotSurface.
            FensaTo.net.OptionalPlotSurface ctr = (FensaTo.net.OptionalPlotSurface)m_ctr;

            ArrayList ary = ctr.getMarkerArrayListByMeter(meter);


            // The second list is read later by drawMarker, so it is replaced before each redraw.
            m_xAry = ctr.getMarkerArrayListByMeter2(meter);

            return ary;
        }

        private ArrayList _updateMarkerByTime(float time, ref Axis axis)
        {

            Axis axis_x = m_ps.XAxis1;
            if (axis_x == null)
            {

                return null;
            }


            FensaTo.net.OptionalPlotSurface ctr = (FensaTo.net.OptionalPlotSurface)m_ctr;

            ArrayList ary = ctr.getMarkerArrayListWithOfs(time);

            m_xAry =    ctr.getMarkerArrayList2WithOfs(time);


            return ary;
        }
        #endregion

        #endregion

        #region 表示関連（PlotSurface との関りの深いもの）

        protected override void drawMarker(ArrayList coordinates)
        {

            // Controls of any other type are skipped without drawing anything.
            if (m_ctr is FensaTo.net.OptionalFrictionPlotSurface)
            {
                FensaTo.net.OptionalFrictionPlotSurface pl = (FensaTo.net.OptionalFrictionPlotSurface)m_ctr;

                if (pl == null)
                {
                    return;
                }

                pl.updateMarkerPlot(coordinates, this.m_xAry);
            }
        }
        #endregion

    }
}
