/*
 * Shows a modal progress window while an ILongTask runs on its own worker thread, and lets the
 * worker report position, text and title back to it. Do starts the thread and then blocks in
 * ShowDialog. The worker calls ShowProgress, ShowProgressAdd, ShowTitle and finally Complete, and
 * each of these marshals itself onto the UI thread with Invoke or BeginInvoke when called off it,
 * choosing between them by syncShowProgress. Cancel sets a flag that the task can read through
 * doCancel and calls the task's CancelTask. When the static ExportToSharedMemory_Progress switch
 * is on, each update is also written as one text line to a named shared memory object.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.InteropServices;

using PrivaLio.SharedMemory;
using System.Security.Permissions;
using System.Data.SqlClient;
using System.DirectoryServices.ActiveDirectory;
using System.Security.Principal;

namespace PrivaLio {
    /// <summary>
    /// Form for long term progress bar with cancelation it!
    /// </summary>
    public class ProgressBarF : Form, IProgressHandler {
        public System.Windows.Forms.ProgressBar Bar;
        private System.Windows.Forms.Button cancelBT;
        private System.Windows.Forms.Label titleLB;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox currentTxt;

        /// <summary>
        /// Holds the raw reported position; it is clamped into min..max only when copied to
        /// Bar.Value, so ShowProgressAdd can accumulate past max without losing the excess.
        /// </summary>
        private int curr = 0;
        private bool _hideCancel = false; 
        private bool _syncShowProgress = false;
        private bool _toPercent = false;
        /// <summary>
        /// Set by the Cancel button and never reset; the running task reads it through doCancel.
        /// </summary>
        private bool _cancel = false;

        private string _currentText = string.Empty;
        private string _title = string.Empty;
        /// <summary>
        /// Static, so one flag spans every instance: true from construction until Complete runs or
        /// cancelling throws.
        /// </summary>
        private static bool _IsBusy = false;

        /// <summary>
        /// Copied to Bar.Style in the constructor and reported in shared memory, so it has to be
        /// set before the form is created.
        /// </summary>
        public static ProgressBarStyle BarStyle;
        /// <summary>
        /// When true, DoProgress also pushes each update to shared memory and ShowTitle(string)
        /// stores the title without redrawing the label.
        /// </summary>
        public static bool ExportToSharedMemory_Progress = false;

        private Thread _ProcjobThread = null;

        private ILongTask _RunThis = null;

        /// <summary>
        /// Created on the first push and reused for the rest of the form's life.
        /// </summary>
        private SharedMemoryClass SMC_Progress = null;     
        /// <summary>
        /// Name of the shared memory object; while it is null or empty nothing is exported even
        /// with the switch on.
        /// </summary>
        public string pbar_Export_Data_Variable_Name = null;

        /// <summary>
        /// Property that indicates has already thrown this from frm or not
        /// </summary>
        public static bool isBusy {
            get { return _IsBusy; }
        }

        /// <summary>
        /// Actual (current) progress bar position
        /// </summary>
        public int current {
            get { return curr; }
            set { curr = value; }
        }

        /// <summary>
        /// Bar max. position
        /// </summary>
        public int max {
            get { return this.ProgressBarFMax; }
            set { this.ProgressBarFMax = value; }
        }

        /// <summary>
        /// The defaults give a 0..100 range; a change reaches the bar on the next DoProgress call
        /// in position mode.
        /// </summary>
        private int ProgressBarFMax = 100;

        /// <summary>
        /// Bar min position
        /// </summary>
        public int min {
            get { return this.ProgressBarFMin; }
            set { this.ProgressBarFMin = value; }
        }

        private int ProgressBarFMin = 0;

        public bool hideCancel {
            get { return _hideCancel; }
        }

        /// <summary>
        /// Define at init will ShowProrgress() method will synchronized with frm or not
        /// </summary>
        public bool syncShowProgress {
            get {return _syncShowProgress; }
            set { _syncShowProgress = value; }
        }

        /// <summary>
        /// Define should be shown position as progress bar or as percents
        /// </summary>
        public bool toPercent {
            get { return _toPercent; }
        }

        /// <summary>
        /// Determines that with we cancel this opearation
        /// </summary>
        public bool doCancel {
            get { return _cancel; }
        }

        /// <summary>
        /// Get or set actually shown txt
        /// </summary>
        public string currentText {
            get { return _currentText; }
            set { _currentText = value; }
        }

        /// <summary>
        /// Get or set title of progress bar window
        /// </summary>
        public string title {
            get { return _title; }
            set { _title = value; }
        }

        [DllImport("user32", EntryPoint = "GetSystemMenu")]
        private static extern IntPtr GetSystemMenu(IntPtr HWND, bool revert);

        [DllImport("user32", EntryPoint = "RemoveMenu")]
        private static extern bool RemoveMenu(IntPtr hMenu, int uPosition, int uFlags);
        

        /// <summary>
        /// A bar without percents and with its Cancel button.
        /// </summary>
        public ProgressBarF() : this(false, false) {
        }

        /// <summary>
        /// A bar with its Cancel button, showing percents or not.
        /// </summary>
        public ProgressBarF(bool toPercent) : this(toPercent, false) {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="_toPercent">Define should be shown position as progress bar or as percents</param>
        public ProgressBarF(bool toPercent, bool hideCancel) {
            // The bar takes min, max and curr as they are at construction, that is 0, 100 and 0,
            // which replaces the Maximum of 1 set by InitializeComponent.
            try {
			    InitializeComponent();
                TopMost = PrivaLio.Form_Utils.TopMostDefine(false);
			    // Marks an operation as active; Do shows the dialog only while this is still true.
			    _IsBusy = true;
			    _toPercent = toPercent;
			    Bar.Minimum = min;
			    Bar.Maximum = max;
			    Bar.Value = curr;
                Bar.Style = BarStyle;
			    currentTxt.Text = _currentText;
                _hideCancel = hideCancel;
                if (hideCancel) {
                    cancelBT.Visible = false;
                }
                StartPosition = FormStartPosition.CenterParent; ;

                this.BringToFront();
		    } catch (Exception e) {
                
            }
        }

        /// <summary>
        /// Procedure that starts long term process (thread run) and show progress frm to user
        /// </summary>
        /// <param name="lt">Long evaluating task object</param>
        public void Do(ILongTask lt) {
            try {
                _RunThis = lt;
                // The task runs on a new thread so that this thread stays free to run the modal
                // dialog loop.
                _ProcjobThread = new Thread(new ThreadStart(lt.RunTask));
                _ProcjobThread.Start();
                // ShowDialog blocks until Complete closes the form; in quiet reporting mode no
                // window appears and Do returns while the task still runs, so callers can wait
                // with JoinThread.
                if (_IsBusy) {
                    if (!ELM_reporting.Quiet_mode_Reporting) {
                        this.ShowDialog();    // thead 
                    }
                }
            }  catch (Exception e) {
               Trace.TraceError("Exception: " + e.Message + " stack: " + e.StackTrace);
            } 
        }

        /// <summary>
        /// if thread that run procedure defined join it to current thread
        /// </summary>
        public void JoinThread() {
            if (_ProcjobThread != null) {
                _ProcjobThread.Join();
            }
        }

        public delegate void ShowTitleDelegate();

        /// <summary>
        /// Method which show new title text defined by the parameter
        /// </summary>
        public void ShowTitle(string title) {
            this.title = title;
            // With shared memory export on, the new title is only stored, not drawn.
            if (!ExportToSharedMemory_Progress) {
                ShowTitle();
            }
        }

        /// <summary>
        /// Method which show title in the progress bar window. Title must be defined before or will be showed default.
        /// </summary>
        public void ShowTitle() {
            ShowTitleDelegate _showT;

            try {
                // currentTxt's thread affinity is tested for the whole form; off the UI thread the
                // method queues itself to run there.
                if (!currentTxt.InvokeRequired) {
                    titleLB.Text = title;
                    titleLB.Update();
                }
                else {
                    _showT = new ShowTitleDelegate(this.ShowTitle);
                    // Invoke waits for the UI thread to apply the change, while BeginInvoke
                    // returns at once.
                    if (syncShowProgress)
                        Invoke(_showT);
                    else
                        BeginInvoke(_showT);
                }
            }  catch (Exception e) {
                string _error = "Exception: " + e.Message + " stack: " + e.StackTrace;
                Trace.TraceError(_error);
            }
        }

        /// <summary>
        /// Shows new progress bar defined by its position
        /// </summary>
        /// <param name="current">New current position of progrees bar.</param>
        public void ShowProgress(int current) {
            ShowProgress(current, currentText);
        }

        /// <summary>
        /// Show new current text defined by its text
        /// </summary>
        /// <param name="currentText">Text defining what we are now doing.</param>
        public void ShowProgress(string currentText) {
            ShowProgress(current, currentText);
        }

        /// <summary>
        /// Shows new progress bar defined by its position
        /// </summary>
        /// <param name="current">New current position of progrees bar.</param>
        /// <param name="currentText">Text defining what we are now doing.</param>
        public void ShowProgress(int current, string currentText) {
            this.current = current;
            this.currentText = currentText;
            DoProgress();
        }

        /// <summary>
        /// Adds a delta to the position instead of replacing it; for example, 40 plus 15 gives 55
        /// before clamping.
        /// </summary>
        public void ShowProgressAdd(int current) {
            this.current += current;
            DoProgress();
        }

        /// <summary>
        /// Appends to the shown text rather than replacing it.
        /// </summary>
        public void ShowProgressAdd(string currentText) {
            this.currentText += currentText;
            DoProgress();
        }

        public void ShowProgressAdd(int current, string currentText) {
            this.current += current;
            this.currentText += currentText;
            DoProgress();
        }

        void DoProgress()
        {
            int i = 0;

            try
            {
                // Only the UI thread may touch the controls, so a call from the worker takes the
                // else branch and comes back here through the delegate.
                if (!currentTxt.InvokeRequired)
                {
                    // In synchronous mode the button and text box are repainted right away instead
                    // of waiting for the next paint message.
                    if (syncShowProgress)
                    {
                        cancelBT.Update();
                        currentTxt.Update();
                    }

                    string display;
                    if (toPercent)
                    {
                        // In percent mode the bar keeps the range it got in the constructor and
                        // its value is the percent clamped to min..max; for example, current 30
                        // with min 0 and max 60 gives 50 and appends " progress: 50%" to the text.
                        i = GetPercent();
                        if (i > max)
                            i = max;
                        else if (i < min)
                            i = min;

                        display = currentText + " progress: " + i + "%";
                    }
                    else
                    {
                        // In position mode the range is applied again each time, so later changes
                        // to min or max take effect, and current is clamped; for example, 130 with
                        // range 0..100 shows 100.
                        Bar.Minimum = min;
                        Bar.Maximum = max;

                        i = current;
                        if (i > max)
                            i = max;
                        else if (i < min)
                            i = min;

                        display = currentText;
                    }
                    Bar.Value = i;

                    if (ExportToSharedMemory_Progress)
                    {
                        // Bar.Value is read back, so the exported value is the clamped one.
                        PushToSharedMemory(display, Bar.Value, min, max);
                    }

                    currentTxt.Text = display;
                }
                else
                {
                    ShowProgressDelegate _prg = new ShowProgressDelegate(this.DoProgress);
                    if (syncShowProgress)
                        Invoke(_prg);
                    else
                        BeginInvoke(_prg);
                }
            }
            catch (Exception e)
            {
                Trace.TraceError("Exception: " + e.Message + " stack: " + e.StackTrace);
            }
        }

        private void PushToSharedMemory(string text, int value, int min, int max)
        {
            try
            {
                // Without a name there is no object to open, so the update is skipped.
                if (string.IsNullOrEmpty(pbar_Export_Data_Variable_Name))
                {
                    return;
                }

                // On the first push only, the named object is opened and RemoveObject is called
                // before any write.
                if (SMC_Progress == null)
                {
                    SMC_Progress = new SharedMemoryClass(pbar_Export_Data_Variable_Name);
                    SMC_Progress.BeginUsingShared_File();
                    SMC_Progress.RemoveObject();
                }

                string ProgressStyle = BarStyle.ToString();

                // One readable line per update, holding the text, the clamped value, the range and
                // the bar style.
                string data_str = string.Format("Current progress position: {0}, Progress current value: {1}, Progress min value: {2}, Progress max value: {3} , Style: {4}", text, value, min, max, ProgressStyle);

                SMC_Progress.WriteToSM(data_str);
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed so that a failed export does not stop the
                // caller's update.
                Trace.TraceError("PushToSharedMemory ProgressBarF => in class: {0} error:{1}", pbar_Export_Data_Variable_Name, e.Message);
            }
        }    

        int GetPercent() {
            // Positions above max report 100 directly.
            if (current > max)
                return 100;
            // The divisor is the width of the range, forced to 1 when min equals max to avoid
            // dividing by zero; for example, current 50 with min 0 and max 200 gives 5000 / 200 =
            // 25.
            int _max = max - min;
            if (_max == 0)
                _max = 1;
            return (current * 100) / _max;
        }

        private void cancelBT_Click(object sender, System.EventArgs e) {
            ClickCancelButton();
        }

        private void frmPrLine_Closing(object sender, System.Windows.Forms.FormClosingEventArgs e) {
        }

        private void ClickCancelButton() {
            // Does nothing until Do has started a task.
            if (_ProcjobThread != null && _RunThis != null) {
                try {
                    _cancel = true;
                    // This runs on the UI thread, and Update repaints at once so the message is
                    // drawn before CancelTask is called.
                    ShowTitle("Cancelling process. Please wait");
                    this.Update();
                    _RunThis.CancelTask();
                    Trace.TraceInformation("_ProcjobThread aborted by user");
                } catch (Exception e) {
                    // If cancelling throws, the busy flag is cleared so the operation is no longer
                    // reported as running.
                    _IsBusy = false;
                }
            }
        }

        /// <summary>
        /// Method for closing progress bar window
        /// </summary>
        public void Complete() {
            CompleteDelegate cpl;
            try {
                // When called from the worker, the method queues itself on the UI thread.
                if (currentTxt.InvokeRequired)  {
                    cpl = new CompleteDelegate(Complete);
                    if (syncShowProgress)
                        Invoke(cpl);
                    else
                        BeginInvoke(cpl);
                }
                else  {
                    // Clearing the flag and closing the form ends the ShowDialog call in Do.
                    _IsBusy = false;
                    Close();
                }
            }  catch (Exception e) {
            }
        }

        public delegate void ShowProgressDelegate();
        public delegate void CompleteDelegate();

        protected override void OnHandleCreated(EventArgs e) {
            base.OnHandleCreated(e);
            // Removes the Close command from the window's system menu by command ID, which also
            // disables the title bar close box, leaving Complete to close the form.
            RemoveMenu(GetSystemMenu(this.Handle, false), 61536, 0);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.Bar = new System.Windows.Forms.ProgressBar();
            this.cancelBT = new System.Windows.Forms.Button();
            this.titleLB = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.currentTxt = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // Bar
            // 
            this.Bar.Location = new System.Drawing.Point(14, 32);
            this.Bar.Maximum = 1;
            this.Bar.Name = "pb";
            this.Bar.Size = new System.Drawing.Size(308, 25);
            this.Bar.TabIndex = 9;
            // 
            // cancelBT
            // 
            this.cancelBT.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.cancelBT.Location = new System.Drawing.Point(131, 161);
            this.cancelBT.Name = "cancelBT";
            this.cancelBT.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.cancelBT.Size = new System.Drawing.Size(75, 23);
            this.cancelBT.TabIndex = 1;
            this.cancelBT.Text = "Cancel";
            this.cancelBT.UseVisualStyleBackColor = true;
            this.cancelBT.Click += new System.EventHandler(this.cancelBT_Click);
            // 
            // titleLB
            // 
            this.titleLB.AutoSize = true;
            this.titleLB.Location = new System.Drawing.Point(12, 9);
            this.titleLB.Name = "titleLB";
            this.titleLB.Size = new System.Drawing.Size(70, 13);
            this.titleLB.TabIndex = 11;
            this.titleLB.Text = "Please wait...";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(11, 72);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(67, 13);
            this.label1.TabIndex = 12;
            this.label1.Text = "In procedure";
            // 
            // currentTxt
            // 
            this.currentTxt.BackColor = System.Drawing.SystemColors.Control;
            this.currentTxt.Location = new System.Drawing.Point(14, 95);
            this.currentTxt.Multiline = true;
            this.currentTxt.Name = "currentTxt";
            this.currentTxt.ReadOnly = true;
            this.currentTxt.Size = new System.Drawing.Size(308, 51);
            this.currentTxt.TabIndex = 14;
            // 
            // ProgressBarF
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(337, 197);
            this.Controls.Add(this.currentTxt);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.titleLB);
            this.Controls.Add(this.Bar);
            this.Controls.Add(this.cancelBT);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProgressBarF";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "ProgressBarF";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmPrLine_Closing);
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

    }
}
