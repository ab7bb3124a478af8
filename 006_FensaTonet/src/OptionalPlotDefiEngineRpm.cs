/*
 * Plots engine speed in rpm on the PANEL_CAN tab: the constructor sets m_panel_tab_no after base()
 * and calls prepare() again, and getGraphInstance returns Df_Rpm.
 */
using FensaTo.net.dp3x_graph;

namespace FensaTo.net
{
	/// <summary>
	/// Df_Rpm グラフを表示するグラフクラス
	/// </summary>
	class OptionalPlotDefiEngineRpm : OptionalPlotSurfaceEx { 

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public OptionalPlotDefiEngineRpm()
			: base()
		{
            m_panel_tab_no = PANEL_CAN;
            prepare();
        }

		public override GraphDataConverter getGraphInstance()
		{
			return new Df_Rpm();
		}

		/// <summary>
		/// グラフのY軸名を取得する仮想メソッド
		/// </summary>
		public override string getYAxisName()
        {
			return "[rpm] (回転数)";
		}
	}
}
