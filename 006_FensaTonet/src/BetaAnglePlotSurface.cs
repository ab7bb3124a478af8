/*
 * Plots the drift angle of each registered car-status array on the shared plot surface base. The
 * constructor installs a right-click menu whose items call the base's print, image-save and lock
 * handlers and this class's GPS interval dialog. Each setCarStatusArray call lets the base
 * register the array, then appends one BetaAngleGraphConverter fed from that same array to
 * m_GraphConverterArray.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using NPlot;
using NPlot.Windows;

namespace FensaTo.net
{
    class BetaAnglePlotSurface : OptionalPlotSurface
    {

        public BetaAnglePlotSurface()
            : base()
        {
            PlotContextMenu rightMenu = new PlotContextMenu();
            System.Collections.ArrayList alst = new System.Collections.ArrayList();
            PlotContextMenu.PlotShowCoordinatesMenuItem print = new PlotContextMenu.PlotShowCoordinatesMenuItem("グラフを印刷", 0, new EventHandler(menuOnPrint));
            PlotContextMenu.PlotShowCoordinatesMenuItem hozon = new PlotContextMenu.PlotShowCoordinatesMenuItem("画像で保存", 0, new EventHandler(menuOnPictSave));
            PlotContextMenu.PlotShowCoordinatesMenuItem lockmenu = new PlotContextMenu.PlotShowCoordinatesMenuItem("＋ロック/解除", 0, new EventHandler(menuLock));
            PlotContextMenu.PlotShowCoordinatesMenuItem gps = new PlotContextMenu.PlotShowCoordinatesMenuItem("GPS間隔設定", 0, new EventHandler(menuGpsLen));

            alst.Add(print);
            alst.Add(hozon);
            alst.Add(lockmenu);
            alst.Add(gps);
            rightMenu.SetMenuItems(alst);
            RightMenu = rightMenu;
            
        }

        public void menuGpsLen(System.Object sender, System.EventArgs e)
        {
            FensaTo.net.Form_DualGps frmo = new Form_DualGps();
            frmo.ShowDialog();
            // Runs after the modal dialog closes, whatever the dialog returned, so the shared
            // singleton recomputes its running-line information with any settings the dialog
            // changed.
            WorldSingleton.getInstance().UpdateRunningLineInfomation();
        }

        public override String getYAxisName()
        {
            return "[deg] (Drift-angle)";
        }

        public override void setCarStatusArray(CarStatusArray ary)
        {
            //呼び出しもとに、GraphConvertInfoを蓄えておく配列を登録
            base.setCarStatusArray(ary);

            BetaAngleGraphConverter gc3 = new BetaAngleGraphConverter();

            gc3.setCarStatusArray(ary);

            // One converter is added per call, so registering the same array twice adds two
            // converters.
            m_GraphConverterArray.Add(gc3);

        }

    }
}
