/*
 * Plots one CSV column, chosen by a keyword, for each registered car-status array, and uses the
 * keyword as the Y-axis name. The constructor installs a right-click menu for print, image save
 * and lock, and marks the surface with the CSV panel number. Each setCarStatusArray call registers
 * the array with the base and appends a CsvGraphConverter built with the current keyword.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using NPlot;
using NPlot.Windows;
using FensaTo.net.dp3x_graph;

namespace FensaTo.net
{
    class CsvPlotSurface : OptionalPlotSurface
    {
        /// <summary>
        /// Until setKeyword is called, this placeholder is both the axis name and the keyword
        /// handed to new converters.
        /// </summary>
        String key = "CSV(no init)";
        public CsvPlotSurface()
            : base()
        {
            m_panel_tab_no = PANEL_CSV;

            PlotContextMenu rightMenu = new PlotContextMenu();
            System.Collections.ArrayList alst = new System.Collections.ArrayList();
            PlotContextMenu.PlotShowCoordinatesMenuItem print = new PlotContextMenu.PlotShowCoordinatesMenuItem("グラフを印刷", 0, new EventHandler(menuOnPrint));
            PlotContextMenu.PlotShowCoordinatesMenuItem hozon = new PlotContextMenu.PlotShowCoordinatesMenuItem("画像で保存", 0, new EventHandler(menuOnPictSave));
            PlotContextMenu.PlotShowCoordinatesMenuItem lockmenu = new PlotContextMenu.PlotShowCoordinatesMenuItem("＋ロック/解除", 0, new EventHandler(menuLock));

            alst.Add(print);
            alst.Add(hozon);
            alst.Add(lockmenu);
            rightMenu.SetMenuItems(alst);
            RightMenu = rightMenu;
            
        }

        public void setKeyword(String key)
        {
            this.key = key;
        }
        public String getKeyword()
        {
            return key;
        }
        public override String getYAxisName()
        {
            return key;
        }

        public override void setCarStatusArray(CarStatusArray ary)
        {
            //呼び出しもとに、GraphConvertInfoを蓄えておく配列を登録
            base.setCarStatusArray(ary);

            CsvGraphConverter gc3 = new CsvGraphConverter();

            // The keyword is copied in when the converter is made, so setKeyword must come before
            // setCarStatusArray. A later setKeyword renames the axis but leaves existing
            // converters on the old keyword.
            gc3.setKeyword(key);

            gc3.setCarStatusArray(ary);

            m_GraphConverterArray.Add(gc3);

        }

    }
}
