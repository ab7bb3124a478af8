/*
 * Plots P. GX in G on the PANEL_ANDROID tab; getGraphInstance returns SP_GX, which the inherited
 * setCarStatusArray fills with data and appends to the converters.
 */
using FensaTo.net.dp3x_graph;

namespace FensaTo.net
{
	/// <summary>
	/// SP_GX グラフを表示するグラフクラス
	/// </summary>
	class OptionalPlotSpGx : OptionalPlotSurfaceEx { 

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public OptionalPlotSpGx()
			: base()
		{
            m_panel_tab_no = PANEL_ANDROID;
            prepare();
        }

		public override GraphDataConverter getGraphInstance()
		{
			return new SP_GX();
		}

		/// <summary>
		/// グラフのY軸名を取得する仮想メソッド
		/// </summary>
		public override string getYAxisName()
        {
			return "[G] (P. GX)";
		}
	}
}
