/*
 * Draws a cross-shaped marker with ControlPaint.DrawReversibleLine, so drawing the same lines
 * twice erases them. draw builds two segments through (x, y), either axis-aligned or turned by
 * m_deg in MODE_RUNNINGLINE_ROTATE. It then clamps their ends to the clip rectangle and remembers
 * the center. drawIfPrevEnable erases by redrawing at the remembered center, and noActive resets
 * the center to -1 so that no erase is attempted. Callers erase before they draw and call noActive
 * after any repaint.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace NPlot.Windows
{
    public class Marker
    {

        /// <summary>
        /// Only MODE_RUNNINGLINE_ROTATE changes the geometry in draw; every other value draws an
        /// axis-aligned cross.
        /// </summary>
        public const int MODE_NORMAL = 0;
        public const int MODE_RUNNINGLINE = 1;
        public const int MODE_RUNNINGLINE_ROTATE = 2;

        //メンバ変数-------
        protected int m_barPosX;
        protected int m_barPosY;
        /// <summary>
        /// Black unless setColor is called; a non-black color adds an extra black pass in draw.
        /// </summary>
        protected Color color_;

        /// <summary>
        /// マーカーのモード
        /// </summary>
        protected int m_mode;


        /// <summary>
        /// 車両の速度.
        /// mode_runningline_rotateの時に使われる
        /// </summary>
        protected double m_spd;

        /// <summary>
        /// 車両の進行方向.
        /// mode_runningline_rotateの時に使われる
        /// </summary>
        protected double m_deg;

        /// <summary>
        /// 十字マークのオフセット
        /// </summary>
        protected int m_offset = 5;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Marker()
        {
            color_ = Color.Black;
        }

        /// <summary>
        /// 表示色を設定
        /// </summary>
        /// <param name="color">色</param>
        public virtual void setColor(
            Color color
        )
        {
            color_ = color;
        }

        /// <summary>
        /// アクティブ状態を解除
        /// </summary>
        public virtual void noActive()
        {
            // (-1, -1) marks the marker as inactive; any other stored position is taken as a cross
            // still on screen.
            m_barPosX = -1;
            m_barPosY = -1;
        }

        /// <summary>
        /// 車両の速度を設定する
        /// </summary>
        /// <param name="spd">速度</param>
        public virtual void setSpd(
            double spd
        )
        {
            m_spd = spd;
        }

        /// <summary>
        /// 方角を設定する
        /// </summary>
        /// <param name="deg">方角</param>
        public virtual void setDeg(
            double deg
        )
        {
            m_deg = deg;
        }

        /// <summary>
        /// マーカーのモードをしていする
        /// </summary>
        /// <param name="mode">モード</param>
        public virtual void setMode(
            int mode
        )
        {
            m_mode = mode;
        }

        /// <summary>
        /// マーカーのモードを取得する
        /// </summary>
        /// <returns>モード</returns>
        public virtual int getMode()
        {
            return m_mode;
        }

        /// <summary>
        /// 前回描いたマーカーを削除する
        /// </summary>
        /// <param name="rect">クリップ矩形</param>
        public virtual void drawRevers(
            Rectangle rect
        )
        {
            // Redraws with the current mode, angle and color, so it erases only if these are
            // unchanged since the cross was drawn.
            draw(m_barPosX, m_barPosY, rect);
        }

        /// <summary>
        /// カーソルを動かしたとき前回の状態が残っていたら削除する
        /// </summary>
        /// <param name="rect">クリップ矩形</param>
        public virtual void drawIfPrevEnable(Rectangle rect)
        {
            // Erasing happens unless both coordinates hold the -1 sentinel.
            if (m_barPosX != -1 || m_barPosY != -1)
            {
                //リバースマークのドローなので座標値が同じなら
                //マーカーを書け消し出来る
                drawRevers(rect);
            }
        }

        /// <summary>
        /// マーカーを描画する
        /// </summary>
        /// <param name="x">横</param>
        /// <param name="y">縦</param>
        /// <param name="rect">クリップ矩形</param>
        public virtual void draw(
           int x,
           int y,
           Rectangle rect
           )
        {
            Point a, b, c, d;
            if (m_mode == MODE_RUNNINGLINE_ROTATE)
            {
                //進行方向に向かせるのではなく
                //進行方向に対してどの向きにマークがあるかを計算する必要がある

                //進行方向
                double rota = (2 * Math.PI) * ((m_deg - 45) / 360);
                // cos r - sin r and sin r + cos r are √2 times the cosine and sine of m_deg, so
                // segment a–b runs along m_deg with half-length about 7 px. For example, m_deg 0
                // and x 100 give a.X = (int)(100.5 - 7.07) = 93 and b.X = 107 at the same y.
                a = new System.Drawing.Point(
                    (int)(0.5 + x - m_offset * (Math.Cos(rota) - Math.Sin(rota))),
                    (int)(0.5 + y - m_offset * (Math.Sin(rota) + Math.Cos(rota)))
                    );
                b = new System.Drawing.Point(
                    (int)(0.5 + x + m_offset * (Math.Cos(rota) - Math.Sin(rota))),
                    (int)(0.5 + y + m_offset * (Math.Sin(rota) + Math.Cos(rota)))
                    );

                //進行方向に対して直角
                rota = (2 * Math.PI) * ((m_deg + 45) / 360);
                // Using m_deg + 45 turns the second segment by 90 degrees, so it is perpendicular
                // to the direction of travel.
                c = new System.Drawing.Point(
                    (int)(0.5 + x - m_offset * (Math.Cos(rota) - Math.Sin(rota))),
                    (int)(0.5 + y - m_offset * (Math.Sin(rota) + Math.Cos(rota)))
                    );
                d = new System.Drawing.Point(
                    (int)(0.5 + x + m_offset * (Math.Cos(rota) - Math.Sin(rota))),
                    (int)(0.5 + y + m_offset * (Math.Sin(rota) + Math.Cos(rota)))
                    );
            }
            else
            {
                // Axis-aligned cross: each segment is 2 × m_offset long, 10 px by default.
                a = new System.Drawing.Point(x - m_offset, y);
                b = new System.Drawing.Point(x + m_offset, y);
                c = new System.Drawing.Point(x, y - m_offset);
                d = new System.Drawing.Point(x, y + m_offset);
            }



            // Ends are clamped before drawing, and an erase clamps the same points the same way,
            // so the lines match.
            a = clipByRectangle(a, rect);
            b = clipByRectangle(b, rect);
            c = clipByRectangle(c, rect);
            d = clipByRectangle(d, rect);

            // draw also does the erasing, so this black pass runs on both the drawing and the
            // erasing call and the two stay symmetric.
            if (color_ != Color.Black)
            {
                //座標値がおなじで色が黒でない時はバグで
                //リバースマークは描けないので黒で描いて透明になるようにする
                ControlPaint.DrawReversibleLine(a, b, Color.Black);
                ControlPaint.DrawReversibleLine(c, d, Color.Black);
            }

            ControlPaint.DrawReversibleLine(a, b, color_);
            ControlPaint.DrawReversibleLine(c, d, color_);

            // The unclamped center is stored for the next erase.
            m_barPosX = x;
            m_barPosY = y;

        }

        /// <summary>
        /// クリップ矩形に入っているか判定する
        /// </summary>
        /// <param name="point">座標</param>
        /// <param name="rect">クリップ矩形</param>
        /// <returns>クリップ矩形に入る座標</returns>
        protected virtual Point clipByRectangle(Point point, Rectangle rect)
        {
            // With Left 10, Right 200, Top 0 and Bottom 150, the point (5, 300) becomes (10, 150);
            // Right and Bottom are used as inclusive bounds.
            if (point.X < rect.Left)
            {
                point.X = rect.Left;
            }
            if (point.X > rect.Right)
            {
                point.X = rect.Right;
            }
            if (point.Y < rect.Top)
            {
                point.Y = rect.Top;
            }
            if (point.Y > rect.Bottom)
            {
                point.Y = rect.Bottom;
            }

            return point;
        }
    }
}
