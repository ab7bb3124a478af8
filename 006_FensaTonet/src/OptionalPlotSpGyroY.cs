/*
 * Plots P. Gyro Y in deg/s on the PANEL_ANDROID tab; the shared base does the work, with this
 * class choosing the SP_Gyro_Y converter and axis label.
 */
using FensaTo.net.dp3x_graph;

namespace FensaTo.net
{
	/// <summary>
	/// SP_GyroY グラフを表示するグラフクラス
	/// </summary>
	class OptionalPlotSpGyroY : OptionalPlotSurfaceEx { 

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public OptionalPlotSpGyroY()
			: base()
		{
            m_panel_tab_no = PANEL_ANDROID;
            prepare();
        }

		public override GraphDataConverter getGraphInstance()
		{
			return new SP_Gyro_Y();
		}

		/// <summary>
		/// グラフのY軸名を取得する仮想メソッド
		/// </summary>
		public override string getYAxisName()
        {
			return "[deg/s] (P. Gyro Y)";
		}
	}
}
