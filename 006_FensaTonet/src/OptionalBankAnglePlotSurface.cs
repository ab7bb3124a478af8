/*
 * Plots bank angle in degrees. The constructor builds the same three-item right-click menu as the
 * other optional surfaces. setCarStatusArray wraps the data in a BankAngleGraphConverter and
 * appends it to the inherited m_GraphConverterArray after the base method has handled the array.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using static NPlot.Windows.PlotSurface2D;

namespace FensaTo.net
{
	/// <summary>
	/// Bank Angle グラフを表示するグラフクラス
	/// </summary>
	class OptionalBankAnglePlotSurface : OptionalPlotSurface{		
		
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public OptionalBankAnglePlotSurface()
			: base()
		{

			PlotContextMenu _m1 = new PlotContextMenu();

			ArrayList m1 = new ArrayList();
			m1.Add(new PlotContextMenu.PlotShowCoordinatesMenuItem("グラフを印刷", 0x0, new EventHandler(this.menuOnPrint)));
			m1.Add(new PlotContextMenu.PlotShowCoordinatesMenuItem("画像で保存", 0x0, new EventHandler(this.menuOnPictSave)));
			// The lock/unlock item goes to the inherited menuLock handler, just as print and save
			// go to menuOnPrint and menuOnPictSave.
			m1.Add(new PlotContextMenu.PlotShowCoordinatesMenuItem("＋ロック/解除", 0x0, new EventHandler(this.menuLock)));
			_m1.SetMenuItems(m1);

			this.RightMenu = _m1;
		}
		/// <summary>
		/// グラフのY軸名を取得する仮想メソッド
		/// </summary>
		public override string getYAxisName()
        {
			return "[deg] (bank)";
		}

		/// <summary>
		/// データからグラフを作るためのオブジェクトをセットアップする
		/// </summary>
		public override void setCarStatusArray(CarStatusArray ary)
        {
			base.setCarStatusArray(ary);
			// A new converter is created on every call and fed the same array as the base, so
			// calling setCarStatusArray twice appends two converters.
			BankAngleGraphConverter obj = new BankAngleGraphConverter();
			obj.setCarStatusArray(ary);
			this.m_GraphConverterArray.Add(obj);

		}
	}
}
