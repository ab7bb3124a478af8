/*
 * Plots vehicle speed pulse in km/h on the PANEL_CAN tab; getGraphInstance supplies C_Ctrl_Spd,
 * which OptionalPlotSurfaceEx.setCarStatusArray feeds the data and stores.
 */
using FensaTo.net.dp3x_graph;

namespace FensaTo.net
{
	/// <summary>
	/// Ctrl_Spd グラフを表示するグラフクラス
	/// </summary>
	class OptionalPlotCanCtrlSpd : OptionalPlotSurfaceEx { 

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public OptionalPlotCanCtrlSpd()
			: base()
		{
            m_panel_tab_no = PANEL_CAN;
            prepare();
        }

		public override GraphDataConverter getGraphInstance()
		{
			return new C_Ctrl_Spd();
		}

		/// <summary>
		/// グラフのY軸名を取得する仮想メソッド
		/// </summary>
		public override string getYAxisName()
        {
			return "[km/h] (車速パルス)";
		}
	}
}
