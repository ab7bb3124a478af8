/*
 * Serves as a base for single-series plots. The constructor builds the right-click menu through
 * prepare(). setCarStatusArray asks the virtual getGraphInstance for a converter, feeds it the
 * array and appends it to m_GraphConverterArray. Subclasses override getGraphInstance and
 * getYAxisName, and may set m_panel_tab_no and call prepare() again in their own constructors.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using static NPlot.Windows.PlotSurface2D;
using FensaTo.net.dp3x_graph;

namespace FensaTo.net
{
	/// <summary>
	/// グラフを表示するグラフクラス
	/// </summary>
	class OptionalPlotSurfaceEx : OptionalPlotSurface{
		
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public OptionalPlotSurfaceEx()
			: base()
		{
			prepare();
		}

        /// <summary>
        /// このメソッドは継承して利用する。
        /// </summary>
        public virtual GraphDataConverter getGraphInstance()
        {
            // This default is used only when a subclass does not override the method, and it
            // matches the default angular velocity axis label below.
            return new AngularVelocityGraphConverter();
        }

		/// <summary>
		/// 初期設定
		/// </summary>
        protected void prepare()
        {

			PlotContextMenu _m1 = new PlotContextMenu();

			ArrayList m1 = new ArrayList();
			m1.Add(new PlotContextMenu.PlotShowCoordinatesMenuItem("グラフを印刷", 0x0, new EventHandler(this.menuOnPrint)));
			m1.Add(new PlotContextMenu.PlotShowCoordinatesMenuItem("画像で保存", 0x0, new EventHandler(this.menuOnPictSave)));
			m1.Add(new PlotContextMenu.PlotShowCoordinatesMenuItem("＋ロック/解除", 0x0, new EventHandler(this.menuLock)));
			_m1.SetMenuItems(m1);

			this.RightMenu = _m1;
		}

		/// <summary>
		/// グラフのY軸名を取得する仮想メソッド
		/// </summary>
		public override string getYAxisName(){
			return "[Angular-V](deg/sec)";
		}

		/// <summary>
		/// データからグラフを作るためのオブジェクトをセットアップする
		/// </summary>
		public override void setCarStatusArray(CarStatusArray ary)
        {
			base.setCarStatusArray(ary);
			// Because this call is virtual, the subclass override picks the converter type. The
			// call happens here at data time, not in the constructor.
			GraphDataConverter obj = getGraphInstance();
			obj.setCarStatusArray(ary);
			this.m_GraphConverterArray.Add(obj);

		}
	}
}
