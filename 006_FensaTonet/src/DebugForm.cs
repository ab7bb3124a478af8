/*
 * Hosts a debug text box: setTextBox titles the window, makes the given text box a child of this
 * form, and passes it to the world singleton for debug output.
 */
using System.Windows.Forms;

namespace FensaTo.net
{
    public class DebugForm : Form
    {
        private TextBox m_textBox;

        /// <summary>
        /// デバッグ文字エリアを設定する
        /// </summary>
        /// <param name="textBox">テキストボックス</param>
        public void setTextBox(TextBox textBox)
        {
            this.Text = "デバッグウィンドウ";
            m_textBox = textBox;
            // テキストボックスの親をこのフォームに
            m_textBox.Parent = this;

            //メインフォームでセットするとnullPointerExceptinになる
            //原因不明：プロパティの同期じゃないのだろうかとっ予想
            WorldSingleton.getInstance().setDebugTextBox(m_textBox);
        }

    }
}
