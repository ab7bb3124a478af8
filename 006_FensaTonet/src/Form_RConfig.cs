/*
 * Dialog that edits a radius cap and a sampling rate: the constructor copies the caller's values
 * into m_R and m_Hz and shows them clamped, and only OK writes the spin boxes back, so callers
 * read m_R and m_Hz after ShowDialog.
 */
namespace FensaTo.net
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>Turning-radius settings: the cap R [m] and the sampling rate [Hz]. Cancel keeps m_R and m_Hz.</summary>
    public class Form_RConfig : Form
    {
        public double m_R;
        public double m_Hz;
        private Button button_cancel;
        private Button button_ok;
        private Label label1;
        private Label label2;
        private NumericUpDown numericUpDown_R;
        private NumericUpDown numericUpDown_Hz;

        public Form_RConfig(double R, double Hz)
        {
            this.m_R = R;
            this.m_Hz = Hz;
            this.InitializeComponent();
            // The clamp keeps Value inside the range InitializeComponent set; e.g. R = 0 shows 1,
            // but m_R stays 0 unless OK is pressed.
            this.numericUpDown_R.Value = (decimal)Math.Min(Math.Max(R, 1), 100000);
            this.numericUpDown_Hz.Value = (decimal)Math.Min(Math.Max(Hz, 0.1), 100);
        }

        private void button_ok_Click(object sender, EventArgs e)
        {
            this.m_R = (double)this.numericUpDown_R.Value;
            this.m_Hz = (double)this.numericUpDown_Hz.Value;
            base.DialogResult = DialogResult.OK;
            base.Close();
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.label2 = new Label();
            this.numericUpDown_R = new NumericUpDown();
            this.numericUpDown_Hz = new NumericUpDown();
            this.button_ok = new Button();
            this.button_cancel = new Button();
            base.SuspendLayout();
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 14);
            this.label1.Text = "旋回半径の上限 [m]";
            this.numericUpDown_R.Location = new Point(150, 12);
            this.numericUpDown_R.Maximum = 100000;
            this.numericUpDown_R.Minimum = 1;
            this.numericUpDown_R.Size = new Size(100, 19);
            this.numericUpDown_R.TabIndex = 0;
            this.label2.AutoSize = true;
            this.label2.Location = new Point(12, 42);
            this.label2.Text = "記録周期 [Hz]";
            this.numericUpDown_Hz.DecimalPlaces = 1;
            this.numericUpDown_Hz.Increment = 0.5M;
            this.numericUpDown_Hz.Location = new Point(150, 40);
            this.numericUpDown_Hz.Maximum = 100;
            this.numericUpDown_Hz.Minimum = 0.1M;
            this.numericUpDown_Hz.Size = new Size(100, 19);
            this.numericUpDown_Hz.TabIndex = 1;
            this.button_ok.Location = new Point(150, 72);
            this.button_ok.Size = new Size(100, 23);
            this.button_ok.TabIndex = 2;
            this.button_ok.Text = "OK";
            this.button_ok.Click += new EventHandler(this.button_ok_Click);
            this.button_cancel.DialogResult = DialogResult.Cancel;
            this.button_cancel.Location = new Point(12, 72);
            this.button_cancel.Size = new Size(100, 23);
            this.button_cancel.TabIndex = 3;
            this.button_cancel.Text = "キャンセル";
            base.AcceptButton = this.button_ok;
            base.CancelButton = this.button_cancel;
            base.ClientSize = new Size(264, 107);
            base.Controls.Add(this.label1);
            base.Controls.Add(this.numericUpDown_R);
            base.Controls.Add(this.label2);
            base.Controls.Add(this.numericUpDown_Hz);
            base.Controls.Add(this.button_ok);
            base.Controls.Add(this.button_cancel);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.Name = "Form_RConfig";
            this.ShowIcon = false;
            this.Text = "旋回半径算出設定";
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
