/*
 * Edits the analyzer settings: a working directory, a mode-switch password, and a two-column grid
 * that maps logger IDs to display names. The constructor fills the fields from WorldSingleton and
 * loads the grid from mactouser.csv under %TEMP%\dp3kiosk\. The grid can also be loaded from, or
 * exported to, a CSV file the user picks. OK writes the grid back to mactouser.csv and then saves
 * the directory and password through WorldSingleton, in that order.
 */
namespace FensaTo.net
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Text;
    using System.Windows.Forms;

    public class Form_AnalyzerMenu : Form
    {
        private Button button_cancel;
        private Button button_LoadLoggerCsv;
        private Button button_ok;
        private Button button_SaveLoggerCsv;
        private Button button_SelectDir;
        private IContainer components = null;
        private DataGridView dataGridView1;
        private Label label1;
        private Label label2;
        private Label label3;
        private Label label4;
        /// <summary>
        /// Holds the %TEMP%\dp3kiosk\ path with a trailing backslash, so file names are appended to
        /// it directly.
        /// </summary>
        private string m_basedir = "";
        private TextBox textBox_Dir;
        private TextBox textBox_Passwd1;
        private TextBox textBox_Passwd2;

        public Form_AnalyzerMenu()
        {
            this.InitializeComponent();
            this.textBox_Dir.Text = WorldSingleton.getInstance().getAnalyzerTempDir();
            this.textBox_Passwd1.Text = WorldSingleton.getInstance().getAnalyzerPass();
            // Both boxes start with the stored password, so pressing OK without retyping it passes
            // the match check.
            this.textBox_Passwd2.Text = this.textBox_Passwd1.Text;
            string kioskDir = Environment.GetEnvironmentVariable("TEMP");
            kioskDir = kioskDir + @"\dp3kiosk\";
            // CreateDirectory does nothing if the folder already exists, so this is safe to repeat
            // on every open.
            Directory.CreateDirectory(kioskDir);
            this.m_basedir = kioskDir;
            string filename = this.m_basedir + "mactouser.csv";
            this.loadCsvToDataGridView(filename);
        }

        private void button_cancel_Click(object sender, EventArgs e)
        {
            base.Close();
        }

        private void button_LoadLoggerCsv_Click(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog
            {
                FileName = "LoggerNameList.csv",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                Filter = "CSVファイル(*.csv)|*.csv",
                FilterIndex = 1,
                Title = "開くファイルを選択してください",
                RestoreDirectory = true,
                CheckFileExists = true,
                CheckPathExists = true
            };
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                // Loading replaces the grid's contents entirely rather than merging with the rows
                // already shown.
                this.loadCsvToDataGridView(dialog.FileName);
            }
        }

        private void button_ok_Click(object sender, EventArgs e)
        {
            // If the passwords differ, nothing is saved and the form stays open.
            if (this.textBox_Passwd1.Text.CompareTo(this.textBox_Passwd2.Text) != 0)
            {
                MessageBox.Show("パスワードが一致しません。入力ミスが無いか再度ご確認ください。");
            }
            else
            {
                // An empty directory gets the same message as a directory that does not exist.
                if (this.textBox_Dir.Text.Length != 0)
                {
                    DirectoryInfo info = new DirectoryInfo(this.textBox_Dir.Text);
                    if (!info.Exists)
                    {
                        MessageBox.Show("指定された作業用ディレクトリが存在しません。再度、選択を行ってください。");
                    }
                    else
                    {
                        string kioskDir = Environment.GetEnvironmentVariable("TEMP");
                        kioskDir = kioskDir + @"\dp3kiosk\";
                        Directory.CreateDirectory(kioskDir);
                        this.m_basedir = kioskDir;
                        string path = this.m_basedir + "mactouser.csv";
                        // Overwrites mactouser.csv from the current grid, using the same code page
                        // as the loader, so the constructor shows these rows the next time the
                        // form opens.
                        using (StreamWriter writer = new StreamWriter(path, false, Encoding.GetEncoding(0x3a4)))
                        {
                            // Row count needs no adjustment because AllowUserToAddRows is false,
                            // which leaves no blank new-entry row at the end.
                            for (int i = 0; i < this.dataGridView1.Rows.Count; i++)
                            {
                                DataGridViewRow row = this.dataGridView1.Rows[i];
                                if (row.Cells.Count >= 2)
                                {
                                    if (row.Cells.Count == 2)
                                    {
                                        writer.WriteLine(Convert.ToString(row.Cells[0].Value) + "," + Convert.ToString(row.Cells[1].Value));
                                    }
                                    else
                                    {
                                        writer.WriteLine(Convert.ToString(row.Cells[0].Value) + "," + Convert.ToString(row.Cells[1].Value) + "," + Convert.ToString(row.Cells[2].Value));
                                    }
                                }
                            }
                        }
                        // The settings are stored only after the CSV is written, so an exception
                        // while writing leaves the stored settings unchanged and the form open.
                        WorldSingleton.getInstance().setAnalyzerPass(this.textBox_Passwd1.Text);
                        WorldSingleton.getInstance().setAnalyzerTempDir(this.textBox_Dir.Text);
                        // Persists the values just set on WorldSingleton.
                        WorldSingleton.getInstance().saveConfigToRegistory();
                        base.Close();
                    }
                    return;
                }
                MessageBox.Show("指定された作業用ディレクトリが存在しません。再度、選択を行ってください。");
            }
        }

        private void button_SaveLoggerCsv_Click(object sender, EventArgs e)
        {
            DataGridViewRow row;
            SaveFileDialog dialog = new SaveFileDialog
            {
                FileName = "LoggerNameList.csv",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                Filter = "CSVファイル(*.csv)|*.csv",
                FilterIndex = 1,
                Title = "保存先のファイルを選択してください",
                RestoreDirectory = true,
                OverwritePrompt = true,
                CheckPathExists = true
            };
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                using (StreamWriter writer = new StreamWriter(dialog.FileName, false, Encoding.GetEncoding(0x3a4)))
                {
                    for (int i = 0; i < this.dataGridView1.Rows.Count; i++)
                    {
                        row = this.dataGridView1.Rows[i];
                        if (row.Cells.Count >= 2)
                        {
                            // A null cell concatenates as an empty string, so a row with only an
                            // ID exports as "ID,".
                            writer.WriteLine(row.Cells[0].Value + "," + row.Cells[1].Value);
                        }
                    }
                }
            }
        }

        private void button_SelectDir_Click(object sender, EventArgs e)
        {
            // The text box takes whatever string BrowseDialog returns; OK checks later that the
            // directory exists.
            this.textBox_Dir.Text = new BrowseFolder().BrowseDialog("フォルダを指定してください。", this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. OK is the AcceptButton, so Enter runs button_ok_Click, and cancel is
        /// the CancelButton, so Escape closes the form.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.textBox_Dir = new TextBox();
            this.button_SelectDir = new Button();
            this.dataGridView1 = new DataGridView();
            this.label2 = new Label();
            this.button_LoadLoggerCsv = new Button();
            this.button_SaveLoggerCsv = new Button();
            this.label3 = new Label();
            this.textBox_Passwd1 = new TextBox();
            this.textBox_Passwd2 = new TextBox();
            this.label4 = new Label();
            this.button_ok = new Button();
            this.button_cancel = new Button();
            ((ISupportInitialize)this.dataGridView1).BeginInit();
            base.SuspendLayout();
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new Size(0xe4, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "作業用ディレクトリ(ログ、PDFの一時保存場所)";
            this.textBox_Dir.Location = new Point(12, 0x18);
            this.textBox_Dir.Name = "textBox_Dir";
            this.textBox_Dir.Size = new Size(0xfc, 0x13);
            this.textBox_Dir.TabIndex = 1;
            this.button_SelectDir.Location = new Point(270, 0x16);
            this.button_SelectDir.Name = "button_SelectDir";
            this.button_SelectDir.Size = new Size(90, 0x17);
            this.button_SelectDir.TabIndex = 2;
            this.button_SelectDir.Text = "ディレクトリ選択";
            this.button_SelectDir.UseVisualStyleBackColor = true;
            this.button_SelectDir.Click += new EventHandler(this.button_SelectDir_Click);
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Location = new Point(12, 0x49);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.RowTemplate.Height = 0x15;
            this.dataGridView1.Size = new Size(0x15c, 0x8e);
            this.dataGridView1.TabIndex = 3;
            this.label2.AutoSize = true;
            this.label2.Location = new Point(12, 0x3a);
            this.label2.Name = "label2";
            this.label2.Size = new Size(0x51, 12);
            this.label2.TabIndex = 4;
            this.label2.Text = "登録済みロガー";
            this.button_LoadLoggerCsv.Location = new Point(14, 0xdd);
            this.button_LoadLoggerCsv.Name = "button_LoadLoggerCsv";
            this.button_LoadLoggerCsv.Size = new Size(0xa2, 0x17);
            this.button_LoadLoggerCsv.TabIndex = 5;
            this.button_LoadLoggerCsv.Text = "CSV読込";
            this.button_LoadLoggerCsv.UseVisualStyleBackColor = true;
            this.button_LoadLoggerCsv.Click += new EventHandler(this.button_LoadLoggerCsv_Click);
            this.button_SaveLoggerCsv.Location = new Point(200, 0xdd);
            this.button_SaveLoggerCsv.Name = "button_SaveLoggerCsv";
            this.button_SaveLoggerCsv.Size = new Size(160, 0x17);
            this.button_SaveLoggerCsv.TabIndex = 6;
            this.button_SaveLoggerCsv.Text = "CSV保存";
            this.button_SaveLoggerCsv.UseVisualStyleBackColor = true;
            this.button_SaveLoggerCsv.Click += new EventHandler(this.button_SaveLoggerCsv_Click);
            this.label3.AutoSize = true;
            this.label3.Location = new Point(12, 0x100);
            this.label3.Name = "label3";
            this.label3.Size = new Size(0x68, 12);
            this.label3.TabIndex = 4;
            this.label3.Text = "モード切替パスワード";
            this.textBox_Passwd1.Location = new Point(0x10, 0x10f);
            this.textBox_Passwd1.Name = "textBox_Passwd1";
            this.textBox_Passwd1.PasswordChar = '*';
            this.textBox_Passwd1.Size = new Size(160, 0x13);
            this.textBox_Passwd1.TabIndex = 7;
            this.textBox_Passwd2.Location = new Point(200, 0x10f);
            this.textBox_Passwd2.Name = "textBox_Passwd2";
            this.textBox_Passwd2.PasswordChar = '*';
            this.textBox_Passwd2.Size = new Size(160, 0x13);
            this.textBox_Passwd2.TabIndex = 8;
            this.label4.AutoSize = true;
            this.label4.Location = new Point(198, 0x100);
            this.label4.Name = "label4";
            this.label4.Size = new Size(76, 12);
            this.label4.TabIndex = 4;
            this.label4.Text = "パスワード確認";
            this.button_ok.Location = new Point(200, 0x128);
            this.button_ok.Name = "button_ok";
            this.button_ok.Size = new Size(160, 0x17);
            this.button_ok.TabIndex = 9;
            this.button_ok.Text = "OK";
            this.button_ok.UseVisualStyleBackColor = true;
            this.button_ok.Click += new EventHandler(this.button_ok_Click);
            this.button_cancel.DialogResult = DialogResult.Cancel;
            this.button_cancel.Location = new Point(14, 0x128);
            this.button_cancel.Name = "button_cancel";
            this.button_cancel.Size = new Size(0xa2, 0x17);
            this.button_cancel.TabIndex = 10;
            this.button_cancel.Text = "キャンセル";
            this.button_cancel.UseVisualStyleBackColor = true;
            this.button_cancel.Click += new EventHandler(this.button_cancel_Click);
            base.AcceptButton = this.button_ok;
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.CancelButton = this.button_cancel;
            base.ClientSize = new Size(0x174, 0x14d);
            base.Controls.Add(this.button_cancel);
            base.Controls.Add(this.button_ok);
            base.Controls.Add(this.textBox_Passwd2);
            base.Controls.Add(this.textBox_Passwd1);
            base.Controls.Add(this.button_SaveLoggerCsv);
            base.Controls.Add(this.button_LoadLoggerCsv);
            base.Controls.Add(this.label4);
            base.Controls.Add(this.label3);
            base.Controls.Add(this.label2);
            base.Controls.Add(this.dataGridView1);
            base.Controls.Add(this.button_SelectDir);
            base.Controls.Add(this.textBox_Dir);
            base.Controls.Add(this.label1);
            base.Name = "Form_AnalyzerMenu";
            this.ShowIcon = false;
            this.Text = "Analyzer管理";
            ((ISupportInitialize)this.dataGridView1).EndInit();
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        /// <summary>
        /// Resets the grid to exactly two columns, mac and name, and only then reads the file, so a
        /// missing file leaves an empty grid with headers.
        /// </summary>
        private void loadCsvToDataGridView(string filename)
        {
            this.dataGridView1.Rows.Clear();
            this.dataGridView1.Columns.Clear();
            this.dataGridView1.Columns.Add("mac", "ロガー固有ID");
            this.dataGridView1.Columns.Add("name", "表示名");
            FileInfo info = new FileInfo(filename);
            if (info.Exists)
            {
                using (StreamReader reader = new StreamReader(filename, Encoding.GetEncoding(0x3a4)))
                {
                    while (!reader.EndOfStream)
                    {
                        // Fields beyond the second are dropped: "AA01,Room 1,x" becomes the row
                        // AA01 / Room 1.
                        string[] strArray = reader.ReadLine().Split(new char[] { ',' });
                        // Lines with no comma, including blank lines, give a single field and are
                        // skipped.
                        if (strArray.Length >= 2)
                        {
                            this.dataGridView1.Rows.Add(new object[] { strArray[0], strArray[1] });
                        }
                    }
                }
            }
        }
    }
}
