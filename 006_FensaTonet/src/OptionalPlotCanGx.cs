/*
 * Plots CAN GX in G on the PANEL_CAN tab; getGraphInstance returns C_GX, which the inherited
 * setCarStatusArray fills with data and appends to the converter list.
 */
using FensaTo.net.dp3x_graph;

namespace FensaTo.net
{
	/// <summary>
	/// C_GX グラフを表示するグラフクラス
	/// </summary>
	class OptionalPlotCanGx : OptionalPlotSurfaceEx { 

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public OptionalPlotCanGx()
			: base()
		{
            m_panel_tab_no = PANEL_CAN;
            prepare();
        }

		public override GraphDataConverter getGraphInstance()
		{
			return new C_GX();
		}

		/// <summary>
		/// グラフのY軸名を取得する仮想メソッド
		/// </summary>
		public override string getYAxisName()
        {
			return "[G] (CAN GX)";
		}
	}
}
