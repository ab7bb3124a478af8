/*
 * Dialog for vehicle weight and sampling rate held in private fields: callers push values in with
 * setKg and setHz after construction, show the dialog, then read getKg and getHz, which change
 * only when OK is pressed.
 */
namespace FensaTo.net
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>Power settings: vehicle weight [kg] and sampling rate [Hz]. Cancel keeps the values set.</summary>
    public class Form_SetWeight : Form
    {
        private Button button_cancel;
        private Button button_ok;
        private Label label1;
        private Label label2;
        private int m_kg;
        private double m_Hz;
        private NumericUpDown numericUpDown_Kg;
        private NumericUpDown numericUpDown_Hz;

        public Form_SetWeight()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Needs the controls the constructor built; m_kg keeps the raw value while the spin box
        /// shows it clamped to 1..100000, so after Cancel getKg returns e.g. 0 unchanged.
        /// </summary>
        public void setKg(int kg)
        {
            this.m_kg = kg;
            this.numericUpDown_Kg.Value = Math.Min(Math.Max(kg, 1), 100000);
        }

        public int getKg()
        {
            return this.m_kg;
        }

        public void setHz(double Hz)
        {
            this.m_Hz = Hz;
            this.numericUpDown_Hz.Value = (decimal)Math.Min(Math.Max(Hz, 0.1), 100);
        }

        public double getHz()
        {
            return this.m_Hz;
        }

        private void button_ok_Click(object sender, EventArgs e)
        {
            this.m_kg = (int)this.numericUpDown_Kg.Value;
            this.m_Hz = (double)this.numericUpDown_Hz.Value;
            base.DialogResult = DialogResult.OK;
            base.Close();
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.label2 = new Label();
            this.numericUpDown_Kg = new NumericUpDown();
            this.numericUpDown_Hz = new NumericUpDown();
            this.button_ok = new Button();
            this.button_cancel = new Button();
            base.SuspendLayout();
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 14);
            this.label1.Text = "車両重量 [kg]";
            this.numericUpDown_Kg.Location = new Point(150, 12);
            this.numericUpDown_Kg.Maximum = 100000;
            this.numericUpDown_Kg.Minimum = 1;
            this.numericUpDown_Kg.Size = new Size(100, 19);
            this.numericUpDown_Kg.TabIndex = 0;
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
            base.Controls.Add(this.numericUpDown_Kg);
            base.Controls.Add(this.label2);
            base.Controls.Add(this.numericUpDown_Hz);
            base.Controls.Add(this.button_ok);
            base.Controls.Add(this.button_cancel);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.Name = "Form_SetWeight";
            this.ShowIcon = false;
            this.Text = "算出設定";
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
