/*
 * A drag-and-drop window that keeps existing files in a list view as absolute paths. The button
 * passes each one to Form1Controller.doOperation in list order, and Log messages are shown in the
 * text box. The constructor routes Log to putMsg; the log file opens on Load and closes on
 * FormClosed.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace LAP_Correct
{
    public class Form1 : Form
    {
        private System.ComponentModel.IContainer components = null;
        private ListView listView1;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private Button button1;
        private TextBox textBox1;

        Form1Controller controller;

        /// <summary>
        /// Passes the process command line, so files given as arguments are in the list when the
        /// window opens.
        /// </summary>
        public Form1() : this(Environment.GetCommandLineArgs())
        {
        }

        internal Form1(string[] args)
        {
            InitializeComponent();
            // Log's message delegate is set before the controller is created, so its output goes
            // to textBox1.
            Log.putMsg = putMsg;
            controller = new Form1Controller();
            // 先頭は実行ファイル自身
            for (int i = 1; i < args.Length; i++)
            {
                addFile(args[i]);
            }
        }

        void putMsg(string str)
        {
            if (textBox1.InvokeRequired)
            {
                // Calls from other threads are posted to the UI thread with BeginInvoke, which
                // returns without waiting.
                textBox1.BeginInvoke(new Log.VoidStringDelegate(putMsg), str);
                return;
            }
            // A bare "\n" is turned into "\r\n" so the multiline TextBox shows line breaks.
            textBox1.AppendText(str.Replace("\n", "\r\n") + "\r\n");
        }

        // 補正中にカレントディレクトリが変わるので、絶対パスで持つ
        void addFile(string path)
        {
            // Paths that are missing, and directories (File.Exists is false for them), are skipped
            // without a message.
            if (!File.Exists(path)) return;
            ArgFile af = new ArgFile(Path.GetFullPath(path));
            ListViewItem item = new ListViewItem(af.ToArray());
            // Tag keeps the ArgFile so that button1_Click can read its path.
            item.Tag = af;
            listView1.Items.Add(item);
        }

        private void listView1_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Copy;
            }
        }

        private void listView1_DragDrop(object sender, DragEventArgs e)
        {
            foreach (string path in (string[])e.Data.GetData(DataFormats.FileDrop))
            {
                addFile(path);
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem item in listView1.Items)
            {
                ArgFile af = (ArgFile)item.Tag;
                // Each file is tried on its own; a failure logs only the exception message, and
                // the loop goes on to the next file.
                try
                {
                    controller.doOperation(af.path);
                }
                catch (Exception ex)
                {
                    Log.u(ex.Message);
                }
            }
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            // The log is placed beside the executable and not in the current directory, which
            // changes during correction.
            Log.prepare(Path.Combine(Application.StartupPath, "LAP_Correct.log"));
        }

        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            Log.close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.listView1 = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.button1 = new System.Windows.Forms.Button();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // listView1
            // 
            this.listView1.AllowDrop = true;
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.listView1.FullRowSelect = true;
            this.listView1.Location = new System.Drawing.Point(12, 12);
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(440, 150);
            this.listView1.TabIndex = 0;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.Details;
            this.listView1.DragDrop += new System.Windows.Forms.DragEventHandler(this.listView1_DragDrop);
            this.listView1.DragEnter += new System.Windows.Forms.DragEventHandler(this.listView1_DragEnter);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "ファイル名";
            this.columnHeader1.Width = 320;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "サイズ";
            this.columnHeader2.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.columnHeader2.Width = 100;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(12, 168);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(440, 36);
            this.button1.TabIndex = 1;
            this.button1.Text = "補正開始";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(12, 210);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBox1.Size = new System.Drawing.Size(440, 150);
            this.textBox1.TabIndex = 2;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(464, 372);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.listView1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.ShowIcon = false;
            this.Text = "LAP+Correct";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Form1_FormClosed);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
