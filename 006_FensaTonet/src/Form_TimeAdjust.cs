/*
 * Dialog that lists alignment points and reports the choice through queries instead of
 * DialogResult: callers fill the list with addTextItem, may preselect with setSelected, show it,
 * then check isOK before reading getSelectedIndex and isChecked.
 */
namespace FensaTo.net
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Chooses where the runs are lined up: item 0 is the recording start, item n the start of
    /// sector n. The check box turns the alignment on.
    /// </summary>
    public class Form_TimeAdjust : Form
    {
        private Button button_cancel;
        private Button button_ok;
        private CheckBox checkBox_Adjust;
        private ListBox listBox_Pec;
        private bool m_ok = false;

        public Form_TimeAdjust()
        {
            this.InitializeComponent();
        }

        public void addTextItem(string text)
        {
            this.listBox_Pec.Items.Add(text);
            if (this.listBox_Pec.SelectedIndex < 0)
            {
                this.listBox_Pec.SelectedIndex = 0;
            }
        }

        public void setSelected(string text)
        {
            this.listBox_Pec.SelectedItem = text;
        }

        public bool isOK()
        {
            return this.m_ok;
        }

        public bool isChecked()
        {
            return this.checkBox_Adjust.Checked;
        }

        public int getSelectedIndex()
        {
            // Max turns the -1 ListBox gives with no selection, e.g. on an empty list, into 0.
            return Math.Max(0, this.listBox_Pec.SelectedIndex);
        }

        private void button_ok_Click(object sender, EventArgs e)
        {
            // OK is recorded in m_ok rather than DialogResult, so isOK is what tells it from
            // Cancel.
            this.m_ok = true;
            base.Close();
        }

        private void InitializeComponent()
        {
            this.listBox_Pec = new ListBox();
            this.checkBox_Adjust = new CheckBox();
            this.button_ok = new Button();
            this.button_cancel = new Button();
            base.SuspendLayout();
            this.listBox_Pec.Location = new Point(12, 12);
            this.listBox_Pec.Name = "listBox_Pec";
            this.listBox_Pec.Size = new Size(260, 112);
            this.listBox_Pec.TabIndex = 0;
            this.checkBox_Adjust.AutoSize = true;
            this.checkBox_Adjust.Checked = true;
            this.checkBox_Adjust.Location = new Point(12, 132);
            this.checkBox_Adjust.Name = "checkBox_Adjust";
            this.checkBox_Adjust.TabIndex = 1;
            this.checkBox_Adjust.Text = "横位置を合わせる";
            this.button_ok.Location = new Point(152, 160);
            this.button_ok.Name = "button_ok";
            this.button_ok.Size = new Size(120, 23);
            this.button_ok.TabIndex = 2;
            this.button_ok.Text = "OK";
            this.button_ok.Click += new EventHandler(this.button_ok_Click);
            this.button_cancel.DialogResult = DialogResult.Cancel;
            this.button_cancel.Location = new Point(12, 160);
            this.button_cancel.Name = "button_cancel";
            this.button_cancel.Size = new Size(120, 23);
            this.button_cancel.TabIndex = 3;
            this.button_cancel.Text = "キャンセル";
            base.AcceptButton = this.button_ok;
            base.CancelButton = this.button_cancel;
            base.ClientSize = new Size(284, 195);
            base.Controls.Add(this.listBox_Pec);
            base.Controls.Add(this.checkBox_Adjust);
            base.Controls.Add(this.button_ok);
            base.Controls.Add(this.button_cancel);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.Name = "Form_TimeAdjust";
            this.ShowIcon = false;
            this.Text = "横位置の調整";
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
