/*
 * Base NPlot surface that holds a list of logs (CarStatusArray) and a parallel list of
 * GraphDataConverter objects, and draws them as lines. Derived classes override setCarStatusArray
 * so that each log also adds one converter; addLinePlot relies on this, because it reads both
 * lists with the same index. addLinePlot puts one line on the surface for each converter it draws,
 * plus a shared vertical marker, and records the Y range. removeLinePlot takes all of these off
 * again, and updateMarkerPlot moves the marker. The getMarkerArrayList* methods sample the visible
 * converters at a time or a distance. Mouse-up, key and menu handlers pass state on to
 * WorldSingleton.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using NPlot.Windows;
using NPlot;
using System.ComponentModel;
using FensaTo.net;

namespace FensaTo.net {
  public abstract class OptionalPlotSurface : NPlot.Windows.PlotSurface2D
  {
    public const int PANEL_GPS = 0;
	public const int PANEL_ANDROID = 1;
	public const int PANEL_CAN     = 2;
	public const int PANEL_CSV     = 3;
	/// <summary>
	/// Returned by getPanelNo; it is protected so derived classes can assign it.
	/// </summary>
	protected int  m_panel_tab_no;
	/// <summary>
	/// Created once by the first addLinePlot with two points. Its abscissa and ordinate ArrayLists
	/// are then changed in place by updateMarkerPlot and removeLinePlot, so the same object is
	/// reused across redraws.
	/// </summary>
	private LinePlot markerLinePlot;
	/// <summary>
	/// The log lines addLinePlot put on the surface, which removeLinePlot takes off again.
	/// </summary>
	private ArrayList m_linePlotArray = new ArrayList();
	/// <summary>
	/// X position at the last full Refresh; updateMarkerPlot compares new positions against it to
	/// choose between Refresh and Invalidate.
	/// </summary>
	private float preRefX;

	/// <summary>
	/// One converter per log, in the same order as m_CarStatusArrayArray. The derived
	/// setCarStatusArray methods fill it, and addLinePlot indexes both lists with one counter.
	/// </summary>
	protected ArrayList m_GraphConverterArray	= new ArrayList();
	protected ArrayList m_CarStatusArrayArray	= new ArrayList();
	/// <summary>
	/// Start inverted so that the first value seen sets both bounds. Together with mYMax they give
	/// the vertical extent of the marker line.
	/// </summary>
	private float mYMin = float.MaxValue;
	private float mYMax = float.MinValue;
	/// <summary>
	/// Last time-shift version read from WorldSingleton; getMarkerArrayListWithOfs refreshes every
	/// converter when the world value differs from this.
	/// </summary>
	private int   m_timeShiftVerCnt    = 0;
	
	/**
	 * コンストラクタ
	 * ログのガジェットに応じてマウスでのクリック後に処理を行うようにする
	*/
	public OptionalPlotSurface()
	{
		// Every mouse button release passes the current X axis range to the singleton.
		this.MouseUp          += new MouseEventHandler(OptionalPlotSurface_MouseUp);
	}

	public int getPanelNo() {
		return m_panel_tab_no;
	}
	
	/**
	 * キー変更
	 * @param
	 * sender
	 * e
	*/ 
	public void menuLock(Object sender, EventArgs e)
	{
		// Flips the same shared Ctrl-key state that OnKeyDown and OnKeyUp set.
		WorldSingleton.getInstance().flipCtrlKey();
	}
	
	/**
	 * マウスでクリックした時の処理です
	 * @param
	 * sender
	 * e
	*/
	protected virtual void OptionalPlotSurface_MouseUp(Object sender, MouseEventArgs e)
	{
		// Without an X axis there is no range to pass on.
		if ( this.XAxis1 == null ) {
			return;
		}
		WorldSingleton.debug_error("OptionalPlotSurface_MouseUp" + this.XAxis1.WorldMin + "/" + this.XAxis1.WorldMax);
		WorldSingleton.getInstance().updatePlotSurfaceByXAxis(this.XAxis1.WorldMin, this.XAxis1.WorldMax);
	}
	/// <summary>
	/// 軸のタイトルを返します。派生クラスで再定義して下さい。
	/// </summary>
	/// <returns>常に""が返ります</returns>
	public virtual String getYAxisName()
	{
		return "";
	}

	/// <summary>
	/// ログデータを設定します。設定されたログデータを表示します。
	/// </summary>
	/// <param name="ary">ログデータ</param>
	public virtual void setCarStatusArray(CarStatusArray ary)
	{
		// Only stores the log. Overrides call this first and then add their converter, which keeps
		// both lists the same length.
		m_CarStatusArrayArray.Add(ary);
	}
	/// <summary>
	/// 保持しているログデータをクリアして下さい
	/// </summary>
	public virtual void clearCarStatusArray()
	{
		// Only the lists are replaced; lines already on the surface stay there until
		// removeLinePlot runs.
		m_CarStatusArrayArray = new ArrayList();
		m_GraphConverterArray = new ArrayList();
	}
	/// <summary>
	/// 保持しているログデータの数を返します
	/// </summary>
	public virtual int getCarStatusArrayLength()
	{
		return m_CarStatusArrayArray.Count;
	}

	/// <summary>
	/// 指定した位置のログデータを返します
	/// </summary>
	public virtual CarStatusArray getCarStatusArrayAt(int i)
	{
		// Only the upper bound is checked here; a negative index reaches the ArrayList indexer,
		// which throws ArgumentOutOfRangeException.
		if(i >= m_CarStatusArrayArray.Count) {
			throw new Exception("out of range");
		}
		return (CarStatusArray)m_CarStatusArrayArray[i];
	}

	/// <summary>
	/// セクターの位置を表示します。派生クラスにて再定義して下さい。
	/// </summary>
	/// <param name="strTime">制限時間</param>
	/// <param name="time">時間</param>
	/// <param name="cnv">コンバート情報</param>
	public virtual void writeSct(string strTime, float time, GraphDataConverter cnv)
	{

	}

	/// <summary>
	/// 描画するグラフをすべて削除して下さい
	/// </summary>
	public virtual void removeLinePlot()
	{
		// NPlot looks for the very plot it is given, so the lines kept by addLinePlot are removed.
		int pc = 0;
		for ( pc = 0; pc < this.m_linePlotArray.Count; pc++) {
			this.Remove((LinePlot)this.m_linePlotArray[pc],false);
		}
		// Clearing means a second call removes nothing twice, and the next addLinePlot starts a
		// fresh list.
		this.m_linePlotArray.Clear();
		// The marker is taken off but kept for reuse. Its X points are reset in place, so it
		// appears at 0 when re-added until updateMarkerPlot moves it.
		if(this.markerLinePlot != null) {
			this.Remove(this.markerLinePlot, false);
			ArrayList xos = (ArrayList)this.markerLinePlot.AbscissaData; 
			xos[0] = 0;
			xos[1] = 0;
		}
	}
	/// <summary>
	/// xで指定された時間にマーカーを表示する
	/// </summary>
	/// <param name="x">時間を指定します</param>
	public void updateMarkerPlot(float x) {
		if(this.markerLinePlot == null) {
			return;
		}
		// Both ends get the same X, which makes a vertical line spanning the Y range found by the
		// last addLinePlot.
		ArrayList xos = (ArrayList)this.markerLinePlot.AbscissaData;
		ArrayList yos = (ArrayList)this.markerLinePlot.OrdinateData;
		xos[0] = x;
		xos[1] = x;
		yos[0] = mYMin;
		yos[1] = mYMax;
		// Redraw rule: a move of more than 1 unit since the last full redraw triggers a
		// synchronous Refresh and stores x; a smaller move only queues a repaint. Example: preRefX
		// 10 and x 10.5 gives Invalidate, and preRefX stays 10. A later x of 11.2 gives Refresh
		// and sets preRefX to 11.2.
		if ( Math.Abs(x - preRefX) > 1 ) {
			this.Refresh();
			preRefX = x;
		} else {
			this.Invalidate();
		}
	}
	/// <summary>
	/// ログをグラフ上に描画する
	/// </summary>
	public virtual void addLinePlot()
	{
		this.SmoothingMode = SmoothingMode.HighQuality;

		bool was_visible = false;

		// The marker starts as two points at (0,0) with a dark gray pen.
		if(this.markerLinePlot == null) {
			this.markerLinePlot = new LinePlot();
			this.markerLinePlot.Pen = new Pen(Color.DarkGray);
			ArrayList xos = new ArrayList();
			ArrayList yos = new ArrayList();
			for(int i = 0; i < 2; i++) {
				xos.Add(0);
				yos.Add(0);
			}
			this.markerLinePlot.AbscissaData = xos;
			this.markerLinePlot.OrdinateData = yos;
		}
		// The marker is re-added on every call and taken off by removeLinePlot, so these two calls
		// need to alternate.
		this.Add(this.markerLinePlot);
		// グラフ上のY軸の範囲を求める
		this.mYMax = float.MinValue;
		this.mYMin = float.MaxValue;
		for ( int pc = 0; pc < this.getCarStatusArrayLength(); pc++) {
			// The converter is read at the same index as the log, so each log must already have
			// its converter.
			GraphDataConverter cnv = (GraphDataConverter)this.m_GraphConverterArray[pc];
			// Hidden converters are skipped, except when nothing has been drawn yet and this is
			// the last one. Example: three logs, all hidden, skips pc 0 and 1 and still draws pc
			// 2. With logs [visible, hidden], pc 0 is drawn and pc 1 is skipped.
			if ( !cnv.getIsVisible() ) {
				if ( was_visible || (pc + 1) < this.getCarStatusArrayLength()) {
					continue;
				}
			}
			was_visible = true;
			LinePlot linePlot = new LinePlot();
			linePlot.Pen = new Pen(WorldSingleton.getInstance().getTrColor(cnv.getColor()),1.5f);
			// X order 0 plots against times; any other value plots against meters.
			if ( WorldSingleton.getInstance().getXOrder() == 0) {
				linePlot.AbscissaData = cnv.getTimes();
				System.Console.WriteLine("linePlot.AbscissaData cnt:" + cnv.getTimes().Count);
			} else {
				linePlot.AbscissaData = cnv.getMeters();
			}
			linePlot.OrdinateData = cnv.getVals();
			System.Console.WriteLine("linePlot.OrdinateData cnt:" + cnv.getVals().Count);
			linePlot.Label = cnv.getName();
			this.Add(linePlot);
			// Kept so that removeLinePlot can take exactly this object off again.
			this.m_linePlotArray.Add(linePlot);
			ArrayList dt = cnv.getVals();
			// A null or empty value list still leaves its line on the surface, but it does not
			// touch the Y range.
			if(dt == null) {
				continue;
			}
			if(dt.Count <= 0) {
				continue;
			}
			// The type of the first element decides how the list is read. A list of any other
			// element type leaves the range unchanged. If no list adds values, mYMin stays at
			// float.MaxValue and mYMax at float.MinValue.
			if(dt[0] is float) {
				for(int i = 0; i < dt.Count; i++) {
					float val = (float)dt[i];
					if(val > mYMax) {
						mYMax = val;
					}
					if(val < mYMin) {
						mYMin = val;
					}
				}
			}
			// Double values are narrowed to float before they are stored as bounds.
			if(dt[0] is double) {
				for(int i = 0; i < dt.Count; i++) {
					double val = (double)dt[i];
					if(val > mYMax) {
						mYMax = (float)val;
					}
					if(val < mYMin) {
						mYMin = (float)val;
					}
				}
			}
		}

	}
	/// <summary>
	/// 指定したメートル位置での表示中のログの値を返します
	/// </summary>
	/// <param name="meter">カーソル位置のメートル</param>
	/// <returns>結果のリスト</returns>
	public virtual ArrayList getMarkerArrayListByMeter(float meter)
	{
		// Returns one float per visible converter, in converter order. Hidden converters leave no
		// slot, and a value that is neither float nor double, null included, becomes 0.
		ArrayList markerArrayList = new ArrayList();
		for ( int pc = 0; pc < this.m_GraphConverterArray.Count; pc++) {
			GraphDataConverter cnv = (GraphDataConverter)this.m_GraphConverterArray[pc];
			if ( cnv.getIsVisible() ) { // 表示しているものだけ戻す
				Object val = cnv.getValByMeter(meter); // そのタイミングの要素
				float fva = 0.0f;
				if(val is float) {
					fva = (float) val;
				}
				if(val is double) {
					fva = (float) (double) val;
				}
				markerArrayList.Add(fva);
			}
		}
		return markerArrayList;
	}
	/// <summary>
	/// Same as getMarkerArrayListByMeter, but samples through getValByMeter2.
	/// </summary>
	public virtual ArrayList getMarkerArrayListByMeter2(float meter)
	{
		ArrayList markerArrayList = new ArrayList();
		for ( int pc = 0; pc < this.m_GraphConverterArray.Count; pc++) {
			GraphDataConverter cnv = (GraphDataConverter)this.m_GraphConverterArray[pc];
			if ( cnv.getIsVisible() ) { // 表示しているものだけ戻す
				Object val = cnv.getValByMeter2(meter); // そのタイミングの要素
				float fva = 0.0f;
				if(val is float) {
					fva = (float) val;
				}
				if(val is double) {
					fva = (float) (double) val;
				}
				markerArrayList.Add(fva);
			}
		}
		return markerArrayList;
	}
	/// <summary>
	/// 指定した時間でのログ要素を返します
	/// </summary>
	/// <param name="targetTime">時間</param>
	/// <returns>表示中のログの値のリスト</returns>
	public virtual ArrayList getMarkerArrayList(float targetTime)
	{
		// Same pattern as the meter lookup, but samples each visible converter by time.
		ArrayList markerArrayList = new ArrayList();
		for ( int pc = 0; pc < this.m_GraphConverterArray.Count; pc++) {
			GraphDataConverter cnv = (GraphDataConverter)this.m_GraphConverterArray[pc];
			if ( cnv.getIsVisible() ) { // 表示しているものだけ戻す
 				Object val = cnv.getValByTime(targetTime); // そのタイミングの要素
				float fva = 0.0f;
				if(val is float) {
					fva = (float) val;
				}
				if(val is double) {
					fva = (float) (double) val;
				}
				markerArrayList.Add(fva);
			}
		}
		return markerArrayList;
	}
	/// <summary>
	/// When the singleton's time-shift version has changed since the last call, every converter,
	/// hidden ones included, is updated from its repository once before sampling. Example: stored 0
	/// and world 1 updates all converters and stores 1; the next call with 1 skips the update.
	/// </summary>
	public virtual ArrayList getMarkerArrayListWithOfs(float targetTime)
	{
		bool timeShiftVerCntUp = false;
		WorldSingleton wld = WorldSingleton.getInstance();
		if(m_timeShiftVerCnt != wld.getTimeShiftVer()) {
			timeShiftVerCntUp = true;
			m_timeShiftVerCnt = wld.getTimeShiftVer();
		}
		ArrayList markerArrayList = new ArrayList();
		for ( int pc = 0; pc < this.m_GraphConverterArray.Count; pc++) {
			GraphDataConverter cnv = (GraphDataConverter)this.m_GraphConverterArray[pc];
			if(timeShiftVerCntUp) {
				cnv.updateFromRepository();
			}
			if ( cnv.getIsVisible() ) { // 表示しているものだけ戻す
 				Object val = cnv.getValByTimeWithOfs(targetTime); // そのタイミングの要素
				float fva = 0.0f;
				if(val is float) {
					fva = (float) val;
				}
				if(val is double) {
					fva = (float) (double) val;
				}
				markerArrayList.Add(fva);
			}
		}
		return markerArrayList;
	}
	/// <summary>
	/// Samples by time through getValByTime2, with the same visibility and float conversion rules.
	/// </summary>
	public virtual ArrayList getMarkerArrayList2(float targetTime)
	{
		ArrayList markerArrayList = new ArrayList();
		for ( int pc = 0; pc < this.m_GraphConverterArray.Count; pc++) {
			GraphDataConverter cnv = (GraphDataConverter)this.m_GraphConverterArray[pc];
			if ( cnv.getIsVisible() ) { // 表示しているものだけ戻す
 				Object val = cnv.getValByTime2(targetTime); // そのタイミングの要素
				float fva = 0.0f;
				if(val is float) {
					fva = (float) val;
				}
				if(val is double) {
					fva = (float) (double) val;
				}
				markerArrayList.Add(fva);
			}
		}
		return markerArrayList;
	}
	/// <summary>
	/// Samples through getValByTime2WithOfs. Unlike getMarkerArrayListWithOfs, it never updates the
	/// converters from the repository first.
	/// </summary>
	public virtual ArrayList getMarkerArrayList2WithOfs(float targetTime)
	{
		ArrayList markerArrayList = new ArrayList();
		for ( int pc = 0; pc < this.m_GraphConverterArray.Count; pc++) {
			GraphDataConverter cnv = (GraphDataConverter)this.m_GraphConverterArray[pc];
			if ( cnv.getIsVisible() ) { // 表示しているものだけ戻す
 				Object val = cnv.getValByTime2WithOfs(targetTime); // そのタイミングの要素
				float fva = 0.0f;
				if(val is float) {
					fva = (float) val;
				}
				if(val is double) {
					fva = (float) (double) val;
				}
				markerArrayList.Add(fva);
			}
		}
		return markerArrayList;
	}

	public void menuOnPrint(object sender, EventArgs e)
	{
		this.Print(true);
	}

	public void menuOnPictSave(object sender, EventArgs e)
	{
		// The image is saved by way of the clipboard: the surface is copied there, read back as a
		// bitmap and written as JPEG, which replaces the clipboard content. Nothing is saved if no
		// bitmap comes back.
		this.CopyToClipboard();
		DataObject data		= (DataObject) Clipboard.GetDataObject();
		System.Drawing.Bitmap bitmap = (System.Drawing.Bitmap)data.GetData(System.Windows.Forms.DataFormats.Bitmap);
		if(bitmap != null) {
			System.Windows.Forms.SaveFileDialog saveDialog = new System.Windows.Forms.SaveFileDialog();
			saveDialog.FileName = "graph.jpg";
			saveDialog.Filter = "画像ファイル(*.jpg)|*.jpg";
			if(saveDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
				bitmap.Save(saveDialog.FileName,System.Drawing.Imaging.ImageFormat.Jpeg);
			}
		}
	}
	/**
	 * 画像のコーデックを返却する内部メソッド
	 * @param
	 * mineType	MIMEタイプ
	*/
	private static ImageCodecInfo GetEncoderInfo(String mineType)
	{
		// Returns the first installed encoder whose MIME type matches exactly, or null when none
		// does.
		ImageCodecInfo[] codecs = ImageCodecInfo.GetImageEncoders();
		foreach(ImageCodecInfo encoder in codecs)
		{
			if(encoder.MimeType == mineType)
			{
				return encoder;
			}
		}
		return null; 
	}
	public virtual PointF getWorldToPhysical(double x, double y)
	{
		// Uses the cached physical axes from the last draw; only the X cache is tested, and
		// without it the result is (0,0).
		if(this.PhysicalXAxis1Cache == null) {
			return new PointF(0.0f, 0.0f);
		}
		PointF ax0p = this.PhysicalXAxis1Cache.WorldToPhysical(x, false);
		PointF ax1p = this.PhysicalYAxis1Cache.WorldToPhysical(y, false);
		return new PointF(ax0p.X,ax1p.Y);
	}
	/// <summary>
	/// 指定したイベント位置のX軸上の値を返します
	/// </summary>
	/// <param name="e">マウスイベント</param>
	/// <returns>X軸上の値</returns>
	public virtual float getMarkerByTime(MouseEventArgs e)
	{
		Point pos		= new Point();
		pos.X	= e.X;
		pos.Y	= e.Y;
		if(this.PhysicalXAxis1Cache == null) {
			return 0.0f;
		}
		// The cached X axis maps the mouse point to a world value on the X axis; this is 0 when
		// nothing has been drawn yet.
		return (float)this.PhysicalXAxis1Cache.PhysicalToWorld(pos,false);
	}
	/**
	 * キー押下を検知してコンテキストメニューの活動状態を変更します
	 * @param 
	 * e	キーイベント
	*/ 
	protected override void OnKeyDown(KeyEventArgs e)
	{
		base.OnKeyDown(e);
		// Ctrl down sets the shared Ctrl state only when the activated number is positive. W calls
		// finishThisProglam only while that state is 1.
		if ( e.KeyCode == Keys.ControlKey ) {
			if (WorldSingleton.getInstance().getActivatedNumber()>0) {
				WorldSingleton.getInstance().setCtrlKeyIsDown();
			}
		} else if ( e.KeyCode == Keys.W ) {
			if ( WorldSingleton.getInstance().getCtrlKeyStatus() == 1) {
				WorldSingleton.getInstance().finishThisProglam();
			}
		}
	}
	protected override void OnKeyUp(KeyEventArgs e)
	{
		base.OnKeyUp(e);
		// Ctrl release clears the shared state under the same activated-number condition as the
		// key press.
		if ( e.KeyCode == Keys.ControlKey ) {
			if (WorldSingleton.getInstance().getActivatedNumber()>0) {
				WorldSingleton.getInstance().setCtrlKeyIsUp();
			}
		}
	}    
  }
}
