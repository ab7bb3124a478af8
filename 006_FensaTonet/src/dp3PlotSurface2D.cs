/*
 * A PlotSurface2D subclass that runs the base key handling first and then passes key presses to
 * FileFinder's shared handler. On Ctrl release it notifies WorldSingleton, but only while at least
 * one item is activated.
 */
using System.Windows.Forms;
using NPlot.Windows;


namespace FensaTo.net
{
    public class dp3PlotSurface2D : PlotSurface2D
    {
        protected override void OnKeyDown(KeyEventArgs e)
        {

            base.OnKeyDown(e);


            FileFinder.keyDownCommon(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);

            if (e.KeyCode == Keys.ControlKey)
            {


                //もしキーコントロールを押していた状態でマーカーが表示されていたら
                //グラフを描き直す
                if (WorldSingleton.getInstance().getActivatedNumber() > 0)
                {
                    WorldSingleton.getInstance().setCtrlKeyIsUp();
                }

            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
        }
    }
}
