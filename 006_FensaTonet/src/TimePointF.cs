using System.Drawing;

namespace FensaTo.net
{
    /// <summary>
    /// One sample with time, distance, plot position, color, heading and speed. Unset fields stay 0
    /// or Color.Empty, and a new point is visible.
    /// </summary>
    public class TimePointF
    {

        /// <summary>
        /// 独立変数としての時間変数.
        /// エクセルファイルを読み込んだ時に平行移動される
        /// </summary>
        private float m_time;

        /// <summary>
        /// 距離
        /// </summary>
        private float m_meter;

        /// <summary>
        /// x座標
        /// </summary>
        private float m_x;

        /// <summary>
        /// y座標
        /// </summary>
        private float m_y;

        /// <summary>
        /// 値に色をつける.
        /// </summary>
        private Color m_color;

        /// <summary>
        /// 方向角度
        /// </summary>
        private double m_deg;

        /// <summary>
        /// 車両速度
        /// </summary>
        private double m_spd;

        /// <summary>
        /// 可視判定
        /// </summary>
        private bool m_isVisible = true;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public TimePointF()
        {

        }

        /// <summary>
        /// コンストラクタ.
        /// 初期値指定
        /// </summary>
        /// <param name="time">時間</param>
        /// <param name="x">横</param>
        /// <param name="y">縦</param>
        public TimePointF(float time, float x, float y)
        {
            // This constructor leaves the distance at 0.
            m_time = time;
            m_x = x;
            m_y = y;
        }

        /// <summary>
        /// コンストラクタ.
        /// 初期値指定
        /// </summary>
        /// <param name="time">時間</param>
        /// <param name="meter">距離</param>
        /// <param name="x">横</param>
        /// <param name="y">縦</param>
        public TimePointF(float time, float meter, float x, float y)
        {
            m_time = time;
            m_meter = meter;
            m_x = x;
            m_y = y;
        }

        /// <summary>
        /// 可視判定.
        /// 可視に設定しなおす
        /// </summary>
        /// <param name="isVisible">表示ならtrue</param>
        public void setVisible(bool isVisible)
        {
            // Hidden points are skipped when markers are drawn and when a time-based center is
            // chosen.
            m_isVisible = isVisible;
        }

        /// <summary>
        /// 可視判定.
        /// 可視ならtrue
        /// </summary>
        /// <returns>可視ならtrue</returns>
        public bool getIsVisible()
        {
            return m_isVisible;
        }

        /// <summary>
        /// 時間の値.
        /// この値は原則的に平行移動を含む
        /// </summary>
        /// <returns>平行移動機能つきの時間値</returns>
        public float getTime()
        {
            return m_time;
        }

        public float getMeter()
        {
            return m_meter;
        }

        /// <summary>
        /// X座標値取得
        /// </summary>
        /// <returns>X座標値</returns>
        public float getX()
        {
            return m_x;
        }

        /// <summary>
        /// Y座標値取得
        /// </summary>
        /// <returns>Y座標値</returns>
        public float getY()
        {
            return m_y;
        }

        /// <summary>
        /// 描画時の色を指定する
        /// </summary>
        /// <param name="color">色</param>
        public void setColor(Color color)
        {
            m_color = color;
        }

        /// <summary>
        /// 描画時の色を取得する
        /// </summary>
        /// <returns>色</returns>
        public Color getColor()
        {
            return m_color;
        }

        public void setDeg(double deg)
        {
            m_deg = deg;
        }

        /// <summary>
        /// Heading in degrees; Marker.draw converts it to radians for rotated marks.
        /// </summary>
        public double getDeg()
        {
            return m_deg;
        }

        public void setSpd(double spd)
        {
            m_spd = spd;
        }

        public double getSpd()
        {
            return m_spd;
        }
    }
}
