/*
 * Speed surface with a "[km/h]" axis. Each log gets a SpeedGraphConverter. The right-click menu is
 * rebuilt on every right click so that its items match the current X order. Menu actions switch
 * the X axis between time and distance, or choose how logs are aligned (recording start or a
 * sector start), and pass the result to WorldSingleton. writeSct draws a vertical line and a text
 * label where a sector time falls on a visible log.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using NPlot.Windows;
using NPlot;
using PlotSurface2D = NPlot.Windows.PlotSurface2D;

namespace FensaTo.net
{
	/// <summary>
	/// 速度描画用サーフェスクラス
	/// </summary>
	class OptionalSpeedPlotSurface : OptionalPlotSurface
	{
		/// <summary>
		/// Alignment choice: 0 means recording start, and n means the start of sector n, following
		/// the item order that menuOnTimeAdjust builds. m_AdjustStart holds the dialog's check
		/// state.
		/// </summary>
		public int m_AdjustedPecIndex;
		public bool m_AdjustStart = true;
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public OptionalSpeedPlotSurface()
		{
			// A right click rebuilds the menu, so items enabled or disabled by X order follow
			// changes made since the last build.
			this.MouseClick		+= new MouseEventHandler(OptionalSpeedPlotSurface_MouseClick);
			updateMenu();
		}
		private void OptionalSpeedPlotSurface_MouseClick(Object sender, MouseEventArgs e)
		{
			if(e.Button == MouseButtons.Right) {
				updateMenu();
			}
		}
		/// <summary>
		/// メニューのデフォルト値の初期化
		/// </summary>
		public void updateMenu()
		{
			PlotSurface2D.PlotContextMenu pc = new PlotSurface2D.PlotContextMenu();
			ArrayList menuItems		= new ArrayList();
			PlotSurface2D.PlotContextMenu.PlotShowCoordinatesMenuItem m1		
				= new PlotSurface2D.PlotContextMenu.PlotShowCoordinatesMenuItem(
					"グラフを印刷", 0, new EventHandler(menuOnPrint));
			menuItems.Add(m1);
			PlotSurface2D.PlotContextMenu.PlotShowCoordinatesMenuItem m2	
				= new NPlot.Windows.PlotSurface2D.PlotContextMenu.PlotShowCoordinatesMenuItem(
					"画像で保存", 0, new EventHandler(menuOnPictSave));
			menuItems.Add(m2);
			// In time order, alignment is offered, and so is switching to distance. That switch is
			// disabled when the activated number is below 201000 and the logger is not official.
			if ( WorldSingleton.getInstance().getXOrder() == 0) {
				PlotSurface2D.PlotContextMenu.PlotShowCoordinatesMenuItem m4Ajst
					= new PlotSurface2D.PlotContextMenu.PlotShowCoordinatesMenuItem(
						"横位置の調整", 0, new EventHandler(menuOnTimeAdjust));
				menuItems.Add(m4Ajst);
				PlotSurface2D.PlotContextMenu.PlotShowCoordinatesMenuItem m4	
					= new NPlot.Windows.PlotSurface2D.PlotContextMenu.PlotShowCoordinatesMenuItem(
						"横軸を距離に変更する(std)", 0, new EventHandler(menuOnSetXasMeter));
				if ( (WorldSingleton.getInstance().getActivatedNumber() < 201000) && (!WorldSingleton.getInstance().isOfficialLogger()) ) {
					m4.MenuItem.Enabled = false;
				}
				menuItems.Add(m4);
			} else {// 距離で表示
				PlotSurface2D.PlotContextMenu.PlotShowCoordinatesMenuItem m4Ajst
					= new PlotSurface2D.PlotContextMenu.PlotShowCoordinatesMenuItem(
					"横位置の調整", 0, new EventHandler(menuOnTimeAdjust));
				// In distance order the alignment item is present but disabled.
				m4Ajst.MenuItem.Enabled = false;
				menuItems.Add(m4Ajst);
				PlotSurface2D.PlotContextMenu.PlotShowCoordinatesMenuItem m3	
					= new NPlot.Windows.PlotSurface2D.PlotContextMenu.PlotShowCoordinatesMenuItem(
						"横軸を時間に変更する", 0, new EventHandler(menuOnSetXasTime));
				menuItems.Add(m3);
			}
			PlotSurface2D.PlotContextMenu.PlotShowCoordinatesMenuItem menuLocker
				= new NPlot.Windows.PlotSurface2D.PlotContextMenu.PlotShowCoordinatesMenuItem(
					"＋ロック/解除", 0, new EventHandler(menuLock));
			menuItems.Add(menuLocker);

			pc.SetMenuItems(menuItems);
			this.RightMenu = pc;
		}

		/// <summary>
		/// 横軸を時間に変更するメニューが選択された時に呼ばれます。
		/// </summary>
		/// <param name="sender">画面（このケース使わない）</param>
		/// <param name="e">キー押下情報（このケース使わない）</param>
		public void menuOnSetXasTime(Object sender, EventArgs e)
		{
			WorldSingleton.getInstance().setXOrderAsTime();
			// Switching to time re-applies the stored alignment, including the start flag;
			// switching to distance passes false for that flag.
			WorldSingleton.getInstance().setAdjustCondition(
				m_AdjustedPecIndex, m_AdjustStart);
			WorldSingleton.getInstance().enableUpdateGraphWhenUpdate();
			WorldSingleton.getInstance().UpdateRunningLineInfomation();
		}
		/// <summary>
		/// 横軸を距離に変更するメニューが選択された時に呼ばれます。
		/// </summary>
		/// <param name="sender">画面（このケース使わない）</param>
		/// <param name="e">キー押下情報（このケース使わない）</param>
		public void menuOnSetXasMeter(Object sender, EventArgs e)
		{
			WorldSingleton.getInstance().setXOrderAsMeter();
			WorldSingleton.getInstance().setAdjustCondition(
				m_AdjustedPecIndex,false);
			WorldSingleton.getInstance().enableUpdateGraphWhenUpdate();
			WorldSingleton.getInstance().UpdateRunningLineInfomation();
		}
		/// <summary>
		/// 横位置の調整メニューが選択された時に呼ばれます。
		/// </summary>
		/// <param name="sender">画面（このケース使わない）</param>
		/// <param name="e">キー押下情報（このケース使わない）</param>
		public void menuOnTimeAdjust(Object sender, EventArgs e)
		{
			int maxSectorNum		= WorldSingleton.getInstance().getMaxSectorNum();
			Form_TimeAdjust frmTm	= new Form_TimeAdjust();
			frmTm.addTextItem("記録開始のタイミングで合わせる");
			String selectedText			= "記録開始のタイミングで合わせる";
			// Item 0 is recording start, and items 1 to maxSectorNum are sectors. The item
			// matching m_AdjustedPecIndex is preselected, and any index outside 1..maxSectorNum
			// falls back to recording start. Example: index 2 with 3 sectors preselects the second
			// sector item.
			for(int i=0; i<maxSectorNum; i++) {
				frmTm.addTextItem("セクター"+(i+1)+"の開始で合わせる");
				if ( this.m_AdjustedPecIndex == (i+1) ) {
					selectedText	= "セクター" + (i+1) + "の開始で合わせる";
				}
			}
			frmTm.setSelected(selectedText);
			frmTm.ShowDialog();
			// Cancelling leaves the stored alignment untouched.
			if ( !frmTm.isOK() ) {
				return;
			}
			
			this.m_AdjustStart	= frmTm.isChecked();
			this.m_AdjustedPecIndex	= frmTm.getSelectedIndex();
			WorldSingleton wld  = WorldSingleton.getInstance();
			wld.setAdjustCondition(this.m_AdjustedPecIndex, this.m_AdjustStart);
			wld.enableUpdateGraphWhenUpdate();
			wld.UpdateRunningLineInfomation();
			// Raising the time-shift version makes the next getMarkerArrayListWithOfs call on a
			// surface update its converters from their repository.
			wld.incTimeShiftVer();
		}
		
		/// <summary>
		/// 描画する単位列を文字列で取得する
		/// </summary>
		/// <returns>単位列</returns>
		public override string getYAxisName()
		{
			return "[km/h]";
		}

		/// <summary>
		/// ログデータを設定します。設定されたログデータを表示します。
		/// </summary>
		/// <param name="ary">ログデータ</param>
		public override void setCarStatusArray(CarStatusArray ary)
		{
			base.setCarStatusArray(ary);
			SpeedGraphConverter cnv	= new SpeedGraphConverter();
			cnv.setCarStatusArray(ary);
			m_GraphConverterArray.Add(cnv);

		}
		/// <summary>
		/// セクターの位置を表示する変更
		/// </summary>
		/// <param name="strTime">制限時間</param>
		/// <param name="time">時間</param>
		/// <param name="cnv">コンバート情報</param>
		public override void writeSct(string strTime, float time, GraphDataConverter cnv)
		{
			if(!cnv.getIsVisible()) {
				return;
			}
			// The sector time is moved by the converter's offset so the line matches that log's
			// shifted data.
			time		= time - (float)cnv.getOffsetTime();
			LinePlot linePlot2 = new LinePlot();
			linePlot2.Pen = new Pen(Color.PaleVioletRed,0.5f);
			
			if ( WorldSingleton.getInstance().getXOrder() == 0) {

				// タイムを表示
				ArrayList tims	=	cnv.getTimes();

				// Finds the first sample after the sector time. The line runs at that time from 0
				// up to that sample's value, and the label sits 10 above the value. If no sample
				// is later, nothing is drawn. Example: times [0, 0.2, 0.4] with time 0.3 picks i =
				// 2.
				for(int i=0;i<tims.Count;i++) {
					float time2	= (float)tims[i];
					if ( time2 > time ) {
						ArrayList xval		= new ArrayList();
						xval.Add(time);
						xval.Add(time);
						linePlot2.AbscissaData = xval;
						ArrayList yval		= new ArrayList();
						yval.Add(0);
						yval.Add(cnv.getVals()[i]);
						linePlot2.OrdinateData = yval;
						this.Add(linePlot2);
						object yobj			= cnv.getVals()[i];
						// The unboxing cast requires the value list to hold boxed floats.
						PointD xyDp		= new PointD(time, 10.0 + (float) yobj);
						TextItem textTime	= new TextItem(xyDp, strTime);
						this.Add(textTime);
						break;
					}
				}
			} else {
				// メートルを表示
				ArrayList mtrs	=	cnv.getMeters();

				for(int i=0;i<mtrs.Count;i++) {
					// Meters are boxed doubles that are unboxed and narrowed. In this branch, time
					// holds a distance that is compared against them.
					float time2	= (float)(double)mtrs[i];
					if ( time2 > time ) {
						ArrayList xval		= new ArrayList();
						xval.Add(time);
						xval.Add(time);
						linePlot2.AbscissaData = xval;
						ArrayList yval		= new ArrayList();
						yval.Add(0);
						yval.Add(cnv.getVals()[i]);
						linePlot2.OrdinateData = yval;
						this.Add(linePlot2);
						object yobj			= cnv.getVals()[i];
						PointD xyDp		= new PointD(time, 10.0 + (float) yobj);
						TextItem textTime	= new TextItem(xyDp, strTime);
						this.Add(textTime);
						break;
					}
				}
			}
		}
	}
}
