/*
 * Lateral-G surface with a "[G](X)" axis. Each log gets an XGGraphConverter. Its right-click menu
 * offers print, save image and lock, all handled in the base class. It has no settings or registry
 * values of its own.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using NPlot.Windows;

namespace FensaTo.net
{
	/// <summary>
	/// 横Gグラフ用サーフェスクラス
	/// </summary>
	class OptionalXGPlotSurface : OptionalPlotSurface
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public OptionalXGPlotSurface()
		{
			PlotSurface2D.PlotContextMenu pc = new PlotSurface2D.PlotContextMenu();
			ArrayList menuItems		= new ArrayList();
			PlotSurface2D.PlotContextMenu.PlotShowCoordinatesMenuItem m1		
				= new PlotSurface2D.PlotContextMenu.PlotShowCoordinatesMenuItem(
					"グラフを印刷", 0, new EventHandler(menuOnPrint));
			PlotSurface2D.PlotContextMenu.PlotShowCoordinatesMenuItem m2	
				= new NPlot.Windows.PlotSurface2D.PlotContextMenu.PlotShowCoordinatesMenuItem(
					"画像で保存", 0, new EventHandler(menuOnPictSave));
			PlotSurface2D.PlotContextMenu.PlotShowCoordinatesMenuItem menuLocker
				= new NPlot.Windows.PlotSurface2D.PlotContextMenu.PlotShowCoordinatesMenuItem(
					"＋ロック/解除", 0, new EventHandler(menuLock));
			menuItems.Add(m1);
			menuItems.Add(m2);
			menuItems.Add(menuLocker);
			pc.SetMenuItems(menuItems);
			this.RightMenu = pc;

		}
		/// <summary>
		/// 描画する単位列を文字列で取得する
		/// </summary>
		/// <returns>単位列</returns>
		public override string getYAxisName()
		{
			return "[G](X)";
		}

		/// <summary>
		/// ログデータを設定します。設定されたログデータを表示します。
		/// </summary>
		/// <param name="ary">ログデータ</param>
		public override void setCarStatusArray(CarStatusArray ary)
		{
			// The base call stores the log first, and the converter is added right after, keeping
			// both lists at the same index as addLinePlot needs.
			base.setCarStatusArray(ary);
			XGGraphConverter cnv = new XGGraphConverter();
			cnv.setCarStatusArray(ary);
			m_GraphConverterArray.Add(cnv);

		}
	}
}
