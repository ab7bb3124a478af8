/*
 * Draws a single reversible line segment between two screen points instead of a cross. It
 * remembers the last drawn ends, with nullPoint (-1000, 1000) marking it as inactive, so erasing
 * redraws exactly those ends.
 */
using System.Drawing;
using System.Windows.Forms;

namespace NPlot.Windows
{
    public class Pecmarker : Marker
    {
        private Point m_org = nullPoint;
        private Point m_dst = nullPoint;

        /// <summary>
        /// Skips mode, angle and the black pre-pass; ends are stored after clamping, so redrawing
        /// them reproduces the same line.
        /// </summary>
        public virtual void draw(
          Point org,//画像原点ベースの始点
          Point dst,//画像原点ベースの終点
           Rectangle rect
         )
        {

            org = clipByRectangle(org, rect);
            dst = clipByRectangle(dst, rect);

            ControlPaint.DrawReversibleLine(org, dst, color_);
            m_org = org;
            m_dst = dst;
        }


        public override void noActive()
        {
            m_org = nullPoint;
            m_dst = nullPoint;
        }

        public override void drawRevers(
           Rectangle rect
           )
        {
            draw(
                m_org,
                m_dst,
                rect
            );

        }

        /// <summary>
        /// 前回の描画が残っていたら削除する
        /// </summary>
        /// <param name="rect">クリップ矩形</param>
        public override void drawIfPrevEnable(Rectangle rect)
        {
            if (m_org != nullPoint || m_dst != nullPoint)
            {
                //リバースマークのドローなので座標値が同じなら
                //マーカーを書け消し出来る
                drawRevers(rect);
            }
        }

        /// <summary>
        /// Static fields are set before instance initializers run, so m_org and m_dst start as this
        /// sentinel.
        /// </summary>
        private static Point nullPoint = new Point(-1000, 1000);
    }
}
