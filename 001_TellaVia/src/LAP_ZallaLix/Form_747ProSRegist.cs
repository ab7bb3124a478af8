using System;
using System.Windows.Forms;

using TellaVia;

namespace LAP_ZallaLix
{
    /// <summary>
    /// Offers to register the licence of a logger that failed the licence check. Registration
    /// goes to the licence server, which is out of reach here: it is always refused, nothing is
    /// stored in the settings, and the dialog returns Cancel.
    /// </summary>
    public class Form_747ProSRegist : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button button_regist;
        private System.Windows.Forms.Button button_cancel;

        public Form_747ProSRegist()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.button_regist = new System.Windows.Forms.Button();
            this.button_cancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(12, 12);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(360, 48);
            this.label1.Text = "このロガーのライセンスが登録されていません。ライセンスを登録しますか。";
            // 
            // button_regist
            // 
            this.button_regist.Location = new System.Drawing.Point(216, 72);
            this.button_regist.Name = "button_regist";
            this.button_regist.Size = new System.Drawing.Size(75, 23);
            this.button_regist.TabIndex = 0;
            this.button_regist.Text = "登録";
            this.button_regist.UseVisualStyleBackColor = true;
            this.button_regist.Click += new System.EventHandler(this.button_regist_Click);
            // 
            // button_cancel
            // 
            this.button_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button_cancel.Location = new System.Drawing.Point(297, 72);
            this.button_cancel.Name = "button_cancel";
            this.button_cancel.Size = new System.Drawing.Size(75, 23);
            this.button_cancel.TabIndex = 1;
            this.button_cancel.Text = "キャンセル";
            this.button_cancel.UseVisualStyleBackColor = true;
            // 
            // Form_747ProSRegist
            // 
            this.CancelButton = this.button_cancel;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(384, 107);
            this.Controls.Add(this.button_cancel);
            this.Controls.Add(this.button_regist);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form_747ProSRegist";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ライセンス登録";
            this.ResumeLayout(false);
        }

        public void setLoggerStatus(LoggerStatus status)
        {
            label1.Text = status.product_name + " (" + status.mac + status.terminal_id + ")\r\n" + label1.Text;
        }

        private void button_regist_Click(object sender, EventArgs e)
        {
            MessageBox.Show( "ライセンスサーバーに接続できないため、登録できませんでした。" );
            this.DialogResult = DialogResult.Cancel;
        }
    }
}
