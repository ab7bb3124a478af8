/*
 * Base plot interaction that owns a pool of Marker crosses drawn as reversible lines over the plot
 * area. The mouse-move and mouse-leave handlers cache the plot surface, its plot area in screen
 * coordinates and the control, and the drawMarker overloads need all three. setPlotSurface does
 * the same caching outside mouse events. drawMarkerByTime and drawMarkerByMeter are empty hooks:
 * subclasses size the pool with setMarkerNum and then call drawMarker. Repainting only forgets
 * marker positions, while leaving the control erases every marker.
 */
using System;
using System.Collections;
using NPlot;
using System.Windows.Forms;
using System.Drawing;
using FensaTo.net;

namespace NPlot.Windows
{
    public class LaplaceLineInteraction : NPlot.Windows.PlotSurface2D.Interactions.Interaction
    {
        //メンバ変数--------------
        protected ArrayList m_markerAry = new ArrayList();

        /// <summary>
        /// Plot area in screen coordinates, the space DrawReversibleLine uses; each marker is
        /// clamped to it.
        /// </summary>
        protected System.Drawing.Rectangle m_clip;
        protected NPlot.PlotSurface2D m_ps;
        protected Control m_ctr;
        /// <summary>
        /// True once the mouse has moved over the plot and false after it leaves; the running-line
        /// subclass recenters axes only while it is false.
        /// </summary>
        protected bool m_forcus;




        public LaplaceLineInteraction()
            : base()
        {
        }

        /// <summary>
        /// The color argument is not stored.
        /// </summary>
        public LaplaceLineInteraction(System.Drawing.Color lineColor)
            : base()
        {
        }

        /// <summary>
        /// A repaint already wipes the reversible lines, so markers are only marked inactive;
        /// erasing them would instead draw new stray lines.
        /// </summary>
        public override void DoPaint(PaintEventArgs pe, int width, int height)
        {
            for (int i = 0; i < m_markerAry.Count; i++)
            {
                Marker marker = (Marker)m_markerAry[i];
                marker.noActive();
            }
        }

        public override bool DoMouseMove(MouseEventArgs e, Control ctr, KeyEventArgs lastKeyEventArgs)
        {
            //もしctrlキーが押されていた時にinteractionがfalseなら又グラフを書き直す
            if (WorldSingleton.getInstance().getCtrlKeyStatus() == 1)
            {
                // While Ctrl is reported as held (status 1), nothing is cached and m_forcus keeps
                // its value.
                return false;
            }

            m_ps = ((PlotSurface2D)ctr).Inner;
            // The cached plot-area box is in client pixels, so it is converted to screen
            // coordinates for clamping and drawing.
            m_clip = ctr.RectangleToScreen(
                 new System.Drawing.Rectangle(
                 m_ps.PlotAreaBoundingBoxCache.X,
                 m_ps.PlotAreaBoundingBoxCache.Y,
                 m_ps.PlotAreaBoundingBoxCache.Width,
                 m_ps.PlotAreaBoundingBoxCache.Height
                 ));
            m_ctr = ctr;
            m_forcus = true;

            return false;
        }

        /// <summary>
        /// マーカーの描画を更新する.
        /// 派生クラスでオーバーライドされる
        /// </summary>
        /// <param name="time">時間</param>
        public virtual void drawMarkerByTime(
            float time
        )
        {

        }

        /// <summary>
        /// マーカーの描画を更新する.
        /// 派生クラスでオーバーライドされる
        /// </summary>
        /// <param name="meter">メーター</param>
        public virtual void drawMarkerByMeter(
            float meter
        )
        {

        }

        /// <summary>
        /// マーカー数を決定する
        /// </summary>
        /// <param name="i">マーカーの数</param>
        protected void setMarkerNum(int i)
        {
            // The pool only grows: with 3 markers, a count of 5 adds two and a count of 2 adds
            // none.
            for (int j = m_markerAry.Count; j < i; j++)
            {
                m_markerAry.Add(new Marker());
            }
        }

        /// <summary>
        /// プロットサーフェイスを設定する
        /// </summary>
        /// <param name="ctr">プロッコントロール</param>
        public void setPlotSurface(
            Control ctr
        )
        {
            m_ps = ((PlotSurface2D)ctr).Inner;
            m_clip = ctr.RectangleToScreen(
                 new System.Drawing.Rectangle(
                 m_ps.PlotAreaBoundingBoxCache.X,
                 m_ps.PlotAreaBoundingBoxCache.Y,
                 m_ps.PlotAreaBoundingBoxCache.Width,
                 m_ps.PlotAreaBoundingBoxCache.Height
                 ));
            m_ctr = ctr;
        }

        /// <summary>
        /// マーカーを描画する
        /// </summary>
        /// <param name="coordinates">位置情報</param>
        protected virtual void drawMarker(
            ArrayList coordinates
        )
        {
            WorldSingleton wrld = WorldSingleton.getInstance();

            // Point i is drawn with marker i, so setMarkerNum must already have sized the pool to
            // coordinates.Count; an invisible point leaves its marker's state untouched.
            for (int i = 0; i < coordinates.Count; i++)
            {
                TimePointF p = (TimePointF)coordinates[i];
                PointF ePoint = wrld.getRunningLineWorldToPhysical(p.getX(), p.getY());
                if (p.getIsVisible() == true)
                {
                    drawMarker((int)ePoint.X, (int)ePoint.Y, (Marker)m_markerAry[i]);
                }
            }
        }

        /// <summary>
        /// マーカーを１つ描画する
        /// </summary>
        /// <param name="eX">物理座標ｘ</param>
        /// <param name="eY">物理座標ｙ</param>
        /// <param name="marker">マーカー</param>
        protected virtual void drawMarker(
            int eX,
            int eY,
            Marker marker)
        {
            if (m_ps == null)
            {
                WorldSingleton.debug_warning("m_ps is null");
                return;
            }

            // Strict test against the plot area in client pixels; the Right - 1 bound also keeps
            // out the last column.
            if (
                 eX > m_ps.PlotAreaBoundingBoxCache.Left &&
                 eX < m_ps.PlotAreaBoundingBoxCache.Right - 1 &&
                 eY > m_ps.PlotAreaBoundingBoxCache.Top &&
                 eY < m_ps.PlotAreaBoundingBoxCache.Bottom
                 )
            {
                // Nothing is drawn or erased until the plot has a cached physical X axis.
                if (m_ps.PhysicalXAxis1Cache != null)
                {

                    Point from2 = m_ctr.PointToScreen(new Point(eX, eY));
                    // The old cross is erased before the new one is drawn; in the other order, a
                    // cross at an unchanged position would wipe out the one just drawn.
                    marker.drawIfPrevEnable(m_clip);
                    // Only the horizontal screen position is tested; a marker outside it is erased
                    // and forgotten.
                    if (from2.X < m_clip.Right &&
                      from2.X > m_clip.Left)
                    {
                        marker.draw(from2.X, from2.Y, m_clip);
                    }
                    else
                    {
                        marker.noActive();
                    }
                }
            }
            else
            {
                // Outside the plot area the old cross is erased and the marker is marked inactive,
                // so a later call does not erase it again.
                marker.drawIfPrevEnable(m_clip);
                marker.noActive();
            }
        }

        /// <summary>
        /// マウスカーソルがコントロールエリアの外に出たら呼ばれる
        /// </summary>
        /// <param name="e">EventArgsの基本的なイベント情報</param>
        /// <param name="ctr">コントロール</param>
        /// <returns>trueなら描画を再開,falseならさく</returns>
        public override bool DoMouseLeave(System.EventArgs e, Control ctr)
        {
            m_ps = ((PlotSurface2D)ctr).Inner;
            m_clip = ctr.RectangleToScreen(
                 new System.Drawing.Rectangle(
                 m_ps.PlotAreaBoundingBoxCache.X,
                 m_ps.PlotAreaBoundingBoxCache.Y,
                 m_ps.PlotAreaBoundingBoxCache.Width,
                 m_ps.PlotAreaBoundingBoxCache.Height
                 ));
            m_ctr = ctr;

            // Every marker in the pool is erased and forgotten, and m_forcus is cleared.
            leaveMarker();

            return false;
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

            // With focus cleared, the next marker update may move the axes to center the current
            // point.
            m_forcus = false;

        }

    }
}
