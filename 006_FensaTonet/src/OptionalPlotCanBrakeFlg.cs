/*
 * Plots the brake flag on the PANEL_CAN tab: the constructor sets m_panel_tab_no after base() and
 * reruns prepare(), and getGraphInstance returns C_Brake_Flg for the inherited setCarStatusArray.
 */
using FensaTo.net.dp3x_graph;

namespace FensaTo.net
{
	/// <summary>
	/// Brake_Flg グラフを表示するグラフクラス
	/// </summary>
	class OptionalPlotCanBrakeFlg : OptionalPlotSurfaceEx { 

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public OptionalPlotCanBrakeFlg()
			: base()
		{
            m_panel_tab_no = PANEL_CAN;
            prepare();
        }

		public override GraphDataConverter getGraphInstance()
		{
			return new C_Brake_Flg();
		}

		/// <summary>
		/// グラフのY軸名を取得する仮想メソッド
		/// </summary>
		public override string getYAxisName()
        {
			return "[ ] (brake flg)";
		}
	}
}
