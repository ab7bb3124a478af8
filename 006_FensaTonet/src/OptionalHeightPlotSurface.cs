/*
 * Plots height in metres from a CarStatusArray. The constructor attaches the shared three-item
 * right-click menu. setCarStatusArray forwards the array to the base, then to a new GPS_Height
 * converter that joins the inherited m_GraphConverterArray.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using static NPlot.Windows.PlotSurface2D;
using FensaTo.net.dp3x_graph;

namespace FensaTo.net
{
	/// <summary>
	/// Height グラフを表示するグラフクラス
	/// </summary>
	class OptionalHeightPlotSurface : OptionalPlotSurface{
		
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public OptionalHeightPlotSurface()
			: base()
		{

			PlotContextMenu _m1 = new PlotContextMenu();

			ArrayList m1 = new ArrayList();
			m1.Add(new PlotContextMenu.PlotShowCoordinatesMenuItem("グラフを印刷", 0x0, new EventHandler(this.menuOnPrint)));
			m1.Add(new PlotContextMenu.PlotShowCoordinatesMenuItem("画像で保存", 0x0, new EventHandler(this.menuOnPictSave)));
			// Each item pairs a label with an inherited handler; the lock/unlock entry calls
			// menuLock.
			m1.Add(new PlotContextMenu.PlotShowCoordinatesMenuItem("＋ロック/解除", 0x0, new EventHandler(this.menuLock)));
			_m1.SetMenuItems(m1);

			this.RightMenu = _m1;
		}
		/// <summary>
		/// グラフのY軸名を取得する仮想メソッド
		/// </summary>
		public override string getYAxisName()
        {
			return "[m](Height)";
		}

		/// <summary>
		/// データからグラフを作るためのオブジェクトをセットアップする
		/// </summary>
		public override void setCarStatusArray(CarStatusArray ary)
        {
			base.setCarStatusArray(ary);
			// A fresh GPS_Height is built per call, fed the same array the base received, and
			// appended to the converter list.
			GPS_Height obj = new GPS_Height();
			obj.setCarStatusArray(ary);
			this.m_GraphConverterArray.Add(obj);

		}
	}
}
