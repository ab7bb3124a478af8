// Stands in for the ProgressDialog sample class (a modal progress form over a BackgroundWorker) that the project took from outside sample code.
using System;
using System.ComponentModel;
using System.Windows.Forms;

/// <summary>
/// Runs the work on a BackgroundWorker while the dialog is shown; ReportProgress(percent, text)
/// updates the bar and the label. ShowDialog returns OK, Cancel (cancel pressed) or Abort (the
/// work threw; see Error).
/// </summary>
public class ProgressDialog : Form
{
    private readonly BackgroundWorker worker = new BackgroundWorker();
    private readonly object argument;
    private readonly Label label = new Label();
    private readonly ProgressBar bar = new ProgressBar();
    private readonly Button cancel = new Button();
    private bool isCanceled;

    public Exception Error { get; private set; }
    public object Result { get; private set; }

    public ProgressDialog(string caption, DoWorkEventHandler doWork, object arg)
    {
        argument = arg;
        Text = caption;
        ClientSize = new System.Drawing.Size(384, 96);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterScreen;
        ControlBox = false;
        label.SetBounds(12, 12, 360, 16);
        bar.SetBounds(12, 34, 360, 23);
        cancel.SetBounds(297, 64, 75, 23);
        cancel.Text = "キャンセル";
        cancel.Click += (s, e) => { isCanceled = true; worker.CancelAsync(); };
        Controls.AddRange(new Control[] { label, bar, cancel });

        worker.WorkerReportsProgress = true;
        worker.WorkerSupportsCancellation = true;
        worker.DoWork += doWork;
        worker.ProgressChanged += (s, e) =>
        {
            bar.Value = Math.Max(0, Math.Min(100, e.ProgressPercentage));
            if (e.UserState != null) label.Text = e.UserState.ToString();
        };
        worker.RunWorkerCompleted += (s, e) =>
        {
            if (e.Error != null) { Error = e.Error; DialogResult = DialogResult.Abort; }
            else if (e.Cancelled || isCanceled) DialogResult = DialogResult.Cancel;
            else { Result = e.Result; DialogResult = DialogResult.OK; }
        };
    }

    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);
        worker.RunWorkerAsync(argument);
    }
}
