using System;
using System.Windows.Forms;

namespace LAP_ZallaLix
{
    /// <summary>
    /// Asks for the logger number and the user's name, mail address and car for a newly plugged
    /// logger.
    /// </summary>
    public class Form_UserInfo : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox textBox_loggerId;
        private System.Windows.Forms.TextBox textBox_user;
        private System.Windows.Forms.TextBox textBox_mail;
        private System.Windows.Forms.TextBox textBox_car;
        private System.Windows.Forms.Button button_ok;
        private System.Windows.Forms.Button button_cancel;

        public Form_UserInfo()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.textBox_loggerId = new System.Windows.Forms.TextBox();
            this.textBox_user = new System.Windows.Forms.TextBox();
            this.textBox_mail = new System.Windows.Forms.TextBox();
            this.textBox_car = new System.Windows.Forms.TextBox();
            this.button_ok = new System.Windows.Forms.Button();
            this.button_cancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(90, 16);
            this.label1.Text = "ロガー番号";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(12, 43);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(90, 16);
            this.label2.Text = "お名前";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(12, 71);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(90, 16);
            this.label3.Text = "メールアドレス";
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(12, 99);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(90, 16);
            this.label4.Text = "車種";
            // 
            // textBox_loggerId
            // 
            this.textBox_loggerId.Location = new System.Drawing.Point(108, 12);
            this.textBox_loggerId.Name = "textBox_loggerId";
            this.textBox_loggerId.Size = new System.Drawing.Size(200, 19);
            this.textBox_loggerId.TabIndex = 0;
            // 
            // textBox_user
            // 
            this.textBox_user.Location = new System.Drawing.Point(108, 40);
            this.textBox_user.Name = "textBox_user";
            this.textBox_user.Size = new System.Drawing.Size(200, 19);
            this.textBox_user.TabIndex = 1;
            // 
            // textBox_mail
            // 
            this.textBox_mail.Location = new System.Drawing.Point(108, 68);
            this.textBox_mail.Name = "textBox_mail";
            this.textBox_mail.Size = new System.Drawing.Size(200, 19);
            this.textBox_mail.TabIndex = 2;
            // 
            // textBox_car
            // 
            this.textBox_car.Location = new System.Drawing.Point(108, 96);
            this.textBox_car.Name = "textBox_car";
            this.textBox_car.Size = new System.Drawing.Size(200, 19);
            this.textBox_car.TabIndex = 3;
            // 
            // button_ok
            // 
            this.button_ok.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button_ok.Location = new System.Drawing.Point(152, 128);
            this.button_ok.Name = "button_ok";
            this.button_ok.Size = new System.Drawing.Size(75, 23);
            this.button_ok.TabIndex = 4;
            this.button_ok.Text = "OK";
            this.button_ok.UseVisualStyleBackColor = true;
            // 
            // button_cancel
            // 
            this.button_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button_cancel.Location = new System.Drawing.Point(233, 128);
            this.button_cancel.Name = "button_cancel";
            this.button_cancel.Size = new System.Drawing.Size(75, 23);
            this.button_cancel.TabIndex = 5;
            this.button_cancel.Text = "キャンセル";
            this.button_cancel.UseVisualStyleBackColor = true;
            // 
            // Form_UserInfo
            // 
            this.AcceptButton = this.button_ok;
            this.CancelButton = this.button_cancel;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(320, 163);
            this.Controls.Add(this.button_cancel);
            this.Controls.Add(this.button_ok);
            this.Controls.Add(this.textBox_car);
            this.Controls.Add(this.textBox_mail);
            this.Controls.Add(this.textBox_user);
            this.Controls.Add(this.textBox_loggerId);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form_UserInfo";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ロガー番号入力";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// A logger number that is not a number gives 0. The port is set by the caller.
        /// </summary>
        public UserInfo getResult()
        {
            long loggerId = 0;
            long.TryParse( textBox_loggerId.Text.Trim(), out loggerId );
            return new UserInfo( textBox_user.Text, "", textBox_mail.Text, textBox_car.Text, loggerId );
        }
    }
}
