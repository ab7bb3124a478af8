/*
 * Plots P. GZ in G on the PANEL_ANDROID tab; getGraphInstance returns SP_GZ, which the inherited
 * setCarStatusArray fills with data and appends to the converters.
 */
using FensaTo.net.dp3x_graph;

namespace FensaTo.net
{
	/// <summary>
	/// SP_GZ グラフを表示するグラフクラス
	/// </summary>
	class OptionalPlotSpGz : OptionalPlotSurfaceEx { 

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public OptionalPlotSpGz()
			: base()
		{
            m_panel_tab_no = PANEL_ANDROID;
            prepare();
        }

		public override GraphDataConverter getGraphInstance()
		{
			return new SP_GZ();
		}

		/// <summary>
		/// グラフのY軸名を取得する仮想メソッド
		/// </summary>
		public override string getYAxisName()
        {
			return "[G] (P. GZ)";
		}
	}
}
