/*
 * Turning-radius surface with a "[m](R)" axis. Each log gets an RGraphConverter configured with an
 * R limit and a rate in Hz. R comes from WorldSingleton, while Hz is kept in its own registry key.
 * The settings dialog can change both, and a change is saved and passed on to the singleton.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using NPlot.Windows;
using Microsoft.Win32;

namespace FensaTo.net
{
	/// <summary>
	/// 旋回半径描画用サーフェスクラス
	/// </summary>
	class OptionalRPlotSurface : OptionalPlotSurface
	{
		double	m_R		=200.0;
		double	m_Hz	=5.0;
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public OptionalRPlotSurface()
		{
			PlotSurface2D.PlotContextMenu pc = new PlotSurface2D.PlotContextMenu();
			ArrayList menuItems		= new ArrayList();
			PlotSurface2D.PlotContextMenu.PlotShowCoordinatesMenuItem menuRConf = 
				new PlotSurface2D.PlotContextMenu.PlotShowCoordinatesMenuItem("旋回半径算出設定", 0, 
				new EventHandler(this.menuOnRConfig));
			PlotSurface2D.PlotContextMenu.PlotShowCoordinatesMenuItem m1		
				= new PlotSurface2D.PlotContextMenu.PlotShowCoordinatesMenuItem(
					"グラフを印刷", 0, new EventHandler(menuOnPrint));
			PlotSurface2D.PlotContextMenu.PlotShowCoordinatesMenuItem m2	
				= new NPlot.Windows.PlotSurface2D.PlotContextMenu.PlotShowCoordinatesMenuItem(
					"画像で保存", 0, new EventHandler(menuOnPictSave));
			PlotSurface2D.PlotContextMenu.PlotShowCoordinatesMenuItem menuLocker
				= new NPlot.Windows.PlotSurface2D.PlotContextMenu.PlotShowCoordinatesMenuItem(
					"＋ロック/解除", 0, new EventHandler(menuLock));
			// -------- 項目をはめ込む -------
			menuItems.Add(menuRConf);
			menuItems.Add(m1);
			menuItems.Add(m2);
			menuItems.Add(menuLocker);
			pc.SetMenuItems(menuItems);
			this.RightMenu = pc;
			loadConfigFromRegistory();
		}
		/// <summary>
		/// Rは全体設定から、Hzはシステム設定からロードする
		/// </summary>
		private void loadConfigFromRegistory()
		{

			RegistryKey regkey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(
				"Software\\FensaToDotNet\\R");

			object regValue	= null;
			// R is read from the singleton on every construction, so the R value saved under this
			// key is not read back here.
			m_R		= WorldSingleton.getInstance().getCournerRLimit();

			regValue	= regkey.GetValue("Hz");
			if(regValue == null) {
				regkey.SetValue("Hz", (int)(m_Hz*100));
			}else{
				// Hz is stored in hundredths; for example, 500 reads back as 5.0.
				m_Hz	= ((int)regValue/100.0);
			}
			regkey.Close();
		}

		/// <summary>
		/// システム設定にRとHzの情報をセーブする
		/// </summary>
		private void saveConfigToRegistory()
		{
			RegistryKey regkey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(
				"Software\\FensaToDotNet\\R");
			// R is written truncated to an int; for example, 200.7 is stored as 200.
			regkey.SetValue("R", (int)m_R);
			regkey.SetValue("Hz", (int)(m_Hz*100));
			regkey.Close();

		}

		/// <summary>
		/// 描画する単位列を文字列で取得する
		/// </summary>
		/// <returns>単位列</returns>
		public override string getYAxisName()
		{
			return "[m](R)";
		}

		/// <summary>
		/// ログデータを設定します。設定されたログデータを表示します。
		/// </summary>
		/// <param name="ary">ログデータ</param>
		public override void setCarStatusArray(CarStatusArray ary)
		{
			base.setCarStatusArray(ary);
			RGraphConverter cnv = new RGraphConverter();
			cnv.setHz(m_Hz);
			cnv.setRLimit(m_R);
			cnv.setCarStatusArray(ary);
			m_GraphConverterArray.Add(cnv);

		}

		/// <summary>
		/// 設定メニューが選択された時にコールされます。RとHzの設定画面を表示します。
		/// </summary>
		/// <param name="sender">画面（このケース使わない）</param>
		/// <param name="e">キー押下情報（このケース使わない）</param>
		public void menuOnRConfig(Object sender, EventArgs e)
		{
			// The form starts with the current values, and its public fields are read back after
			// it closes.
			Form_RConfig frmRConf = new Form_RConfig(m_R,m_Hz);
			frmRConf.ShowDialog();
			// The singleton is updated and the values saved only when R or Hz changed.
			if ( m_R != frmRConf.m_R || m_Hz != frmRConf.m_Hz) {
				m_R		= frmRConf.m_R;
				m_Hz	= frmRConf.m_Hz;
				WorldSingleton.getInstance().UpdateRunningLineInfomation();
				saveConfigToRegistory();
			}
		}
	}
}
