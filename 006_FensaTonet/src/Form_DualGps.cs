/*
 * Dialog that edits the spacing between a dual-GPS run's two antennas in centimetres, read from
 * and written back to WorldSingleton.
 */
namespace FensaTo.net
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>Distance between the two GPS antennas [cm] of a dual-GPS run.</summary>
    public class Form_DualGps : Form
    {
        private Button button_cancel;
        private Button button_ok;
        private Label label1;
        private NumericUpDown numericUpDown_Len;

        public Form_DualGps()
        {
            this.InitializeComponent();
            // NumericUpDown throws if Value is outside 1..10000, so the stored value is clamped
            // first; for example, 0 shows as 1.
            this.numericUpDown_Len.Value = Math.Min(Math.Max(WorldSingleton.getInstance().getDualGpsLen(), 1), 10000);
        }

        private void button_ok_Click(object sender, EventArgs e)
        {
            // Only OK writes back; Cancel closes through CancelButton and leaves the stored length
            // unchanged.
            WorldSingleton.getInstance().setDualGpsLen((int)this.numericUpDown_Len.Value);
            base.DialogResult = DialogResult.OK;
            base.Close();
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.numericUpDown_Len = new NumericUpDown();
            this.button_ok = new Button();
            this.button_cancel = new Button();
            base.SuspendLayout();
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 14);
            this.label1.Text = "GPS間隔 [cm]";
            this.numericUpDown_Len.Location = new Point(150, 12);
            this.numericUpDown_Len.Maximum = 10000;
            this.numericUpDown_Len.Minimum = 1;
            this.numericUpDown_Len.Size = new Size(100, 19);
            this.numericUpDown_Len.TabIndex = 0;
            this.button_ok.Location = new Point(150, 44);
            this.button_ok.Size = new Size(100, 23);
            this.button_ok.TabIndex = 1;
            this.button_ok.Text = "OK";
            this.button_ok.Click += new EventHandler(this.button_ok_Click);
            this.button_cancel.DialogResult = DialogResult.Cancel;
            this.button_cancel.Location = new Point(12, 44);
            this.button_cancel.Size = new Size(100, 23);
            this.button_cancel.TabIndex = 2;
            this.button_cancel.Text = "キャンセル";
            base.AcceptButton = this.button_ok;
            base.CancelButton = this.button_cancel;
            base.ClientSize = new Size(264, 79);
            base.Controls.Add(this.label1);
            base.Controls.Add(this.numericUpDown_Len);
            base.Controls.Add(this.button_ok);
            base.Controls.Add(this.button_cancel);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.Name = "Form_DualGps";
            this.ShowIcon = false;
            this.Text = "GPS間隔設定";
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
