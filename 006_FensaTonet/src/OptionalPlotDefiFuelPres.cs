/*
 * Plots fuel pressure in kPa on the PANEL_CAN tab; the base surface does the work, with
 * getGraphInstance choosing Df_FuelPres and getYAxisName the label.
 */
using FensaTo.net.dp3x_graph;

namespace FensaTo.net
{
	/// <summary>
	/// Df_FuelPres グラフを表示するグラフクラス
	/// </summary>
	class OptionalPlotDefiFuelPres : OptionalPlotSurfaceEx { 

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public OptionalPlotDefiFuelPres()
			: base()
		{
            m_panel_tab_no = PANEL_CAN;
            prepare();
        }

		public override GraphDataConverter getGraphInstance()
		{
			return new Df_FuelPres();
		}

		/// <summary>
		/// グラフのY軸名を取得する仮想メソッド
		/// </summary>
		public override string getYAxisName()
        {
			return "[kPa] (燃圧)";
		}
	}
}
