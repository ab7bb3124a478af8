/*
 * Plots lateral G from a CarStatusArray. The constructor attaches the print, save-as-image and
 * lock/unlock right-click menu. setCarStatusArray forwards the array to the base, then wraps it in
 * a YGGraphConverter appended to the inherited m_GraphConverterArray. Unlike the surfaces in this
 * folder that are not marked public, this class is public.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using static NPlot.Windows.PlotSurface2D;

namespace FensaTo.net
{
	/// <summary>
	/// G-Y グラフを表示するグラフクラス
	/// </summary>
	public class OptionalYGPlotSurface : OptionalPlotSurface
	{

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public OptionalYGPlotSurface()
			: base()
		{

			PlotContextMenu _m1 = new PlotContextMenu();

			ArrayList m1 = new ArrayList();
			m1.Add(new PlotContextMenu.PlotShowCoordinatesMenuItem("グラフを印刷", 0x0, new EventHandler(this.menuOnPrint)));
			m1.Add(new PlotContextMenu.PlotShowCoordinatesMenuItem("画像で保存", 0x0, new EventHandler(this.menuOnPictSave)));
			m1.Add(new PlotContextMenu.PlotShowCoordinatesMenuItem("＋ロック/解除", 0x0, new EventHandler(this.menuLock)));
			_m1.SetMenuItems(m1);

			// The menu is attached only after SetMenuItems has filled it.
			this.RightMenu = _m1;

		}

		/// <summary>
		/// グラフのY軸名を取得する仮想メソッド
		/// </summary>
		public override string getYAxisName()
        {
			return "[G](Y)";
		}

		/// <summary>
		/// データからグラフを作るためのオブジェクトをセットアップする
		/// </summary>
		public override void setCarStatusArray(CarStatusArray ary)
        {
			base.setCarStatusArray(ary);
			// A new converter is created on every call with the same array the base received, so
			// repeated calls append more converters.
			YGGraphConverter ygGConv = new YGGraphConverter();
			ygGConv.setCarStatusArray(ary);
			this.m_GraphConverterArray.Add(ygGConv);

		}
	}
}
