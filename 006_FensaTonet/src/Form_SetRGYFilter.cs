/*
 * Dialog for the two static filter limits: the constructor shows s_minKmh and s_maxR, and OK
 * writes the spin boxes back into those statics, which every later reader sees; Cancel leaves them
 * untouched.
 */
namespace FensaTo.net
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Filter of the R–GY scatter: records slower than s_minKmh or with a radius of s_maxR or more
    /// are left out. OK returns DialogResult.OK.
    /// </summary>
    public class Form_SetRGYFilter : Form
    {
        public static double s_minKmh = 10;
        public static double s_maxR = 200;
        private Button button_cancel;
        private Button button_ok;
        private Label label1;
        private Label label2;
        private NumericUpDown numericUpDown_Kmh;
        private NumericUpDown numericUpDown_R;

        public Form_SetRGYFilter()
        {
            this.InitializeComponent();
            // The statics must lie within 0..500 km/h and 1..100000 m, the spin boxes' ranges, or
            // assigning Value throws.
            this.numericUpDown_Kmh.Value = (decimal)s_minKmh;
            this.numericUpDown_R.Value = (decimal)s_maxR;
        }

        private void button_ok_Click(object sender, EventArgs e)
        {
            s_minKmh = (double)this.numericUpDown_Kmh.Value;
            s_maxR = (double)this.numericUpDown_R.Value;
            base.DialogResult = DialogResult.OK;
            base.Close();
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.label2 = new Label();
            this.numericUpDown_Kmh = new NumericUpDown();
            this.numericUpDown_R = new NumericUpDown();
            this.button_ok = new Button();
            this.button_cancel = new Button();
            base.SuspendLayout();
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 14);
            this.label1.Text = "最低速度 [km/h]";
            this.numericUpDown_Kmh.Location = new Point(150, 12);
            this.numericUpDown_Kmh.Maximum = 500;
            this.numericUpDown_Kmh.Size = new Size(100, 19);
            this.numericUpDown_Kmh.TabIndex = 0;
            this.label2.AutoSize = true;
            this.label2.Location = new Point(12, 42);
            this.label2.Text = "最大旋回半径 [m]";
            this.numericUpDown_R.Location = new Point(150, 40);
            this.numericUpDown_R.Maximum = 100000;
            this.numericUpDown_R.Minimum = 1;
            this.numericUpDown_R.Size = new Size(100, 19);
            this.numericUpDown_R.TabIndex = 1;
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
            base.Controls.Add(this.numericUpDown_Kmh);
            base.Controls.Add(this.label2);
            base.Controls.Add(this.numericUpDown_R);
            base.Controls.Add(this.button_ok);
            base.Controls.Add(this.button_cancel);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.Name = "Form_SetRGYFilter";
            this.ShowIcon = false;
            this.Text = "情報フィルタ";
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
