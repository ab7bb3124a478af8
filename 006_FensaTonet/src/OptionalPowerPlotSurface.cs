/*
 * Power surface with a "[ps]" axis. Each log gets a PowerGraphConverter configured with a weight
 * in kg and a rate in Hz. Both values are kept under a current-user registry key; they are loaded
 * when the surface is constructed and saved when the settings dialog changes them. The right-click
 * menu offers settings, print, save image and lock.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Data;
using NPlot.Windows;
using NPlot;
using PlotSurface2D = NPlot.Windows.PlotSurface2D;
using Microsoft.Win32;

namespace FensaTo.net
{
	/// <summary>
	/// パワー分析表示用サーフェスクラス
	/// </summary>
	class OptionalPowerPlotSurface : OptionalPlotSurface
	{

		/// <summary>
		/// Defaults for when the registry has no value yet; in that case they are written to the
		/// registry.
		/// </summary>
		int		m_kg = 1300;
		double	m_Hz = 5.0;
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public OptionalPowerPlotSurface()
		{
			PlotSurface2D.PlotContextMenu pc = new PlotSurface2D.PlotContextMenu();
			ArrayList menuItems		= new ArrayList();
			PlotSurface2D.PlotContextMenu.PlotShowCoordinatesMenuItem menuWaight 
				= new NPlot.Windows.PlotSurface2D.PlotContextMenu.PlotShowCoordinatesMenuItem(
				"算出設定", 0, new EventHandler(this.menuWaight));
			PlotSurface2D.PlotContextMenu.PlotShowCoordinatesMenuItem m1		
				= new PlotSurface2D.PlotContextMenu.PlotShowCoordinatesMenuItem(
					"グラフを印刷", 0, new EventHandler(menuOnPrint));
			PlotSurface2D.PlotContextMenu.PlotShowCoordinatesMenuItem m2	
				= new NPlot.Windows.PlotSurface2D.PlotContextMenu.PlotShowCoordinatesMenuItem(
					"画像で保存", 0, new EventHandler(menuOnPictSave));
			PlotSurface2D.PlotContextMenu.PlotShowCoordinatesMenuItem menuLocker
				= new NPlot.Windows.PlotSurface2D.PlotContextMenu.PlotShowCoordinatesMenuItem(
					"＋ロック/解除", 0, new EventHandler(menuLock));

			menuItems.Add(menuWaight);
			menuItems.Add(m1);
			menuItems.Add(m2);
			menuItems.Add(menuLocker);
			pc.SetMenuItems(menuItems);
			this.RightMenu = pc;

			loadConfigFromRegistory();

		}
		/// <summary>
		/// システム設定からGとHzの情報をロードする
		/// </summary>
		private void loadConfigFromRegistory()
		{

			// CreateSubKey opens the key, or creates it if it is missing, so GetValue can run on
			// first use.
			RegistryKey regkey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(
				"Software\\FensaToDotNet\\KG");

			object regValue	= regkey.GetValue("kg");
			if(regValue == null) {
				regkey.SetValue("kg", m_kg);
			}else{
				// Values are stored as integers. Hz is kept in hundredths: the default 5.0 is
				// written as 500, and a stored 500 reads back as 5.0.
				m_kg	= (int)regValue;
			}
			regValue	= regkey.GetValue("Hz");
			if(regValue == null) {
				regkey.SetValue("Hz", (int)(m_Hz*100));
			}else{
				m_Hz	= ((int)regValue/100.0);
			}
			regkey.Close();
		}

		/// <summary>
		/// システム設定にGとHzの情報をセーブする
		/// </summary>
		private void saveConfigToRegistory()
		{
			RegistryKey regkey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(
				"Software\\FensaToDotNet\\KG");
			regkey.SetValue("kg", m_kg);
			// Rounding keeps a value such as 4.35 from being written as 434 when the product lands
			// just under 435.
			regkey.SetValue("Hz", (int)Math.Round(m_Hz*100));
			regkey.Close();

		}
		/// <summary>
		/// 描画する単位列を文字列で取得する
		/// </summary>
		/// <returns>単位列</returns>
		public override string getYAxisName()
		{
			return "[ps]";
		}
		/// <summary>
		/// ログデータを設定します。設定されたログデータを表示します。
		/// </summary>
		/// <param name="ary">ログデータ</param>
		public override void setCarStatusArray(CarStatusArray ary)
		{
			base.setCarStatusArray(ary);
			// The converter is given the kg and Hz that are current at this call.
			PowerGraphConverter cnv = new PowerGraphConverter();
			cnv.setKg(m_kg);
			cnv.setHz(m_Hz);
			cnv.setCarStatusArray(ary);
			m_GraphConverterArray.Add(cnv);

		}
		/// <summary>
		/// 設定メニューが選択された時にコールされます。KgとHzの設定画面を表示します。
		/// </summary>
		/// <param name="sender">画面（このケース使わない）</param>
		/// <param name="e">キー押下情報（このケース使わない）</param>
		public void menuWaight(Object sender, EventArgs e)
		{
			Form_SetWeight wgt = new Form_SetWeight();
			wgt.setKg(m_kg);
			wgt.setHz(m_Hz);
			wgt.ShowDialog();
			// After the dialog closes, the form's values are compared with the current ones. The
			// singleton update and the registry save only run when at least one of them changed.
			if(m_kg != wgt.getKg() || m_Hz != wgt.getHz())
			{
				m_kg = wgt.getKg();
				m_Hz = wgt.getHz();
				WorldSingleton.getInstance().UpdateRunningLineInfomation();
				saveConfigToRegistory();
			}
		}
	}
}
