using System.Windows.Forms;

namespace FensaTo.net
{
	/// <summary>Shortcut keys shared by the host's controls.</summary>
	public class FileFinder
	{
		/// <summary>Ctrl (with activation) marks the Ctrl key down; W while it is down ends the program.</summary>
		public static void keyDownCommon(KeyEventArgs e)
		{
			WorldSingleton wld = WorldSingleton.getInstance();
			if (e.KeyCode == Keys.ControlKey)
			{
				if (wld.getActivatedNumber() > 0)
				{
					wld.setCtrlKeyIsDown();
				}
			}
			else if (e.KeyCode == Keys.W)
			{
				if (wld.getCtrlKeyStatus() == 1)
				{
					wld.finishThisProglam();
				}
			}
		}
	}
}
