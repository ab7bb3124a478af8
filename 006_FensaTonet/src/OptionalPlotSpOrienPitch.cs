/*
 * Plots the pitch angle in degrees on the PANEL_ANDROID tab; getGraphInstance supplies
 * SP_Orien_Pitch, which OptionalPlotSurfaceEx.setCarStatusArray gives the data and adds to its
 * converter list.
 */
using FensaTo.net.dp3x_graph;

namespace FensaTo.net
{
	/// <summary>
	/// SP_Orien_Pitch グラフを表示するグラフクラス
	/// </summary>
	class OptionalPlotSpOrienPitch : OptionalPlotSurfaceEx { 

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public OptionalPlotSpOrienPitch()
			: base()
		{
            m_panel_tab_no = PANEL_ANDROID;
            prepare();
        }

		public override GraphDataConverter getGraphInstance()
		{
			return new SP_Orien_Pitch();
		}

		/// <summary>
		/// グラフのY軸名を取得する仮想メソッド
		/// </summary>
		public override string getYAxisName()
        {
			return "[deg] (P. 傾斜角)";
		}
	}
}
