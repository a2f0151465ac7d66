/*
 * Copies or moves a set of files and folders into one destination folder on a BackgroundWorker,
 * while a progress dialog shows a percentage and the current source and target paths. A caller
 * sets Mode, SourceItems and Destination, then calls a Show or ShowDialog method. Each of those
 * runs Init to total the source bytes and set up the bar, then starts the worker. OnDoWork picks
 * Copy or Move, which walk folders recursively and pass a running byte count by reference, so each
 * percentage covers everything handled so far. Progress events update the bar and labels, and
 * either completion or the Cancel event closes the form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Security;
using System.Diagnostics;

using System.Drawing;

using PrivaLio;

namespace sessioninterfaces.Forms
{
    /// <summary>
    /// Drives the Minimum, Maximum, Style and ProgressBarValue members of the Progress base form.
    /// </summary>
    public class DirectoryCopier : sessioninterfaces.Forms.Progress
    {
        #region Private Fields
        private int progress_min = 0;
        private int progress_max = 100;
        private Mode mode = Mode.Copy;
        /// <summary>
        /// Sum of all source file sizes, computed by Init and used as the denominator of every
        /// percentage; when it is zero, every report is 100.
        /// </summary>
        private long total_bytes = 0;
        private string[] sourceItem = null;
        private string destName = null;
        #endregion

        private System.ComponentModel.IContainer components;

        private System.ComponentModel.BackgroundWorker backgroundWorker1;
        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.Label sourceLabel;
        private System.Windows.Forms.Label destinationLabel;
        private System.Windows.Forms.Label source;
        private System.Windows.Forms.Label destination;

        #region Initialization
        public DirectoryCopier() : base()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }
        #endregion

        #region Event Handling
        /// <summary>
        /// Handles the base form's Cancel event. CancelAsync only sets CancellationPending, which
        /// Copy and Move check before each item, so the item in progress still finishes while the
        /// form closes at once.
        /// </summary>
        private void OnCancel(object sender, CancelEventArgs e)
        {
            backgroundWorker1.CancelAsync();

            this.Close();
        }
        #endregion

        /// <summary>
        /// The fixed 0 to 100 bounds that Init pushes onto the base bar match the percentages
        /// computed in Copy and Move.
        /// </summary>
        private int Minimum
        {
            get
            {
                return progress_min;
            }
        }

        private int Maximum
        {
            get
            {
                return progress_max;
            }
        }

        private System.Windows.Forms.ProgressBarStyle Style
        {
            get
            {
                return ProgressBarStyle.Blocks;
            }
        }

        /// <summary>
        /// Wraps the base form's ProgressBarValue and is set from the ProgressChanged handler.
        /// </summary>
        private int Value
        {
            get
            {
                return ProgressBarValue;
            }
            set
            {
                ProgressBarValue = value;
            }
        }

        /// <summary>
        /// Must run before the worker starts because Copy and Move read total_bytes, and
        /// SourceItems must already be set since it is enumerated here. A file adds its length, a
        /// folder adds Shared_Methods.FolderSize, and a path that is neither adds nothing.
        /// </summary>
        private void Init()
        {
            // Calculate total bytes to be copied
            foreach( string item in sourceItem )
            {
                if ( File.Exists(item) )
                {
                    total_bytes = total_bytes + new FileInfo(item).Length;
                }
                else if ( Directory.Exists(item) )
                {
                    total_bytes = total_bytes + Shared_Methods.FolderSize(item);
                }
            }

            base.Minimum = this.Minimum;
            base.Maximum = this.Maximum;
            base.Style = this.Style;

            // The title text is picked by Mode: one resource string for Copy and another for every
            // other mode.
            lblTitle.Text = (Mode == Mode.Copy)
                ? ResourceLoader.ResolveString(520480674)
                : ResourceLoader.ResolveString(520480351);
        }

        #region Public Members
        /// <summary>
        /// Hides the base Show with new so that Init and the worker start come first; a call
        /// through a Progress-typed reference would reach the base method instead.
        /// </summary>
        public new void Show()
        {
            Init();

            backgroundWorker1.RunWorkerAsync();
            base.Show();
        }

        public new void Show(IWin32Window owner)
        {
            Init();

            backgroundWorker1.RunWorkerAsync();
            base.Show(owner);
        }

        /// <summary>
        /// Same order as Show: Init, then the worker, then the modal loop, which returns once
        /// RunWorkerCompleted or OnCancel closes the form.
        /// </summary>
        public new DialogResult ShowDialog()
        {
            Init();

            backgroundWorker1.RunWorkerAsync();
            return base.ShowDialog();
        }

        public new DialogResult ShowDialog(IWin32Window owner)
        {
            Init();

            backgroundWorker1.RunWorkerAsync();
            return base.ShowDialog(owner);
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Only Copy and Move are acted on by OnDoWork; Init also reads it to choose the title.
        /// </summary>
        public Mode Mode
        {
            get
            {
                return mode;
            }
            set
            {
                mode = value;
            }
        }

        /// <summary>
        /// Each entry may be a file or a folder path; the array is stored as given.
        /// </summary>
        public string[] SourceItems
        {
            get
            {
                return sourceItem;
            }
            set
            {
                sourceItem = value;
            }
        }

        /// <summary>
        /// The folder is created if missing; a null or empty value makes Copy and Move return
        /// without doing anything.
        /// </summary>
        public string Destination
        {
            get
            {
                return destName;
            }
            set
            {
                destName = value;
            }
        }
        #endregion

        #region File/Dir Copy / Move
        /// <summary>
        /// Starts the shared byte counter at zero for a top-level copy.
        /// </summary>
        private void Copy(string[] source, string destination)
        {
            long copied_bytes = 0;
            Copy(source, destination, ref copied_bytes);
        }

        /// <summary>
        /// Copies each item into destination and recurses into folders, so source\X\... ends up
        /// under destination\X\...; copied_bytes is passed by ref so nested calls keep one running
        /// total. If the destination folder cannot be created, the whole list is skipped with no
        /// report.
        /// </summary>
        private void Copy(string[] source, string destination, ref long copied_bytes)
        {
            if (source == null || source.Length == 0 || string.IsNullOrEmpty(destination) || backgroundWorker1.CancellationPending)
            {
                return;
            }

            bool bPathCreated = true;
            try
            {
                if (!Directory.Exists(destination))
                {
                    Directory.CreateDirectory(destination);
                }
            }
            catch (UnauthorizedAccessException)
            {
                bPathCreated = false;
            }
            catch (ArgumentNullException)
            {
                bPathCreated = false;
            }
            catch (PathTooLongException)
            {
                bPathCreated = false;
            }
            catch (IOException)
            {
                bPathCreated = false;
            }

            if(bPathCreated)
            {
                foreach(string item in source)
                {
                    // Only UnauthorizedAccessException and SecurityException are logged and
                    // skipped per item; any other exception leaves Copy.
                    try
                    {
                        if (backgroundWorker1.CancellationPending)
                        {
                            break;
                        }

                        if (File.Exists(item))
                        {
                            // File
                            FileInfo fi = new FileInfo(item);
                            if (fi.Exists)
                            {
                                // The file is counted before it is copied, so the reported
                                // percentage already includes it. For example, with total 400, 100
                                // bytes done earlier and this file 100 bytes: 100*200/400 = 50,
                                // using long integer division.
                                copied_bytes = copied_bytes + fi.Length;
                                string destFile = Path.Combine(destination, fi.Name);

                                // Update progress bar
                                int progress = total_bytes > 0 ? Convert.ToInt32(100 * copied_bytes / total_bytes) : 100;
                                this.backgroundWorker1.ReportProgress(progress,
                                    new NamePair(fi.FullName, destFile));

                                File.Copy(item, destFile);
                            }
                        }
                        else if (Directory.Exists(item))
                        {
                            DirectoryInfo di = new DirectoryInfo(item);

                            List<string> lstItems = new List<string>();
                            // Gathers the immediate subfolders that match the resolved pattern
                            // plus all immediate files; deeper levels are gathered by the
                            // recursive call.
                            lstItems.AddRange(Directory.GetDirectories(item, ResourceLoader.ResolveString(520480692), SearchOption.TopDirectoryOnly));
                            lstItems.AddRange(Directory.GetFiles(item));

                            // The target folder takes the source folder's own name, and the
                            // recursive call creates it.
                            Copy(lstItems.ToArray(), Path.Combine(destination, di.Name), ref copied_bytes);
                        }
                    }
                    catch (UnauthorizedAccessException e)
                    {
                        Trace.TraceError(string.Format(ResourceLoader.ResolveString(520480700), e.ToString()));
                    }
                    catch (SecurityException e)
                    {
                        Trace.TraceError(string.Format(ResourceLoader.ResolveString(520480700), e.ToString()));
                    }
                }
            }
        }

        private void Move(string[] source, string destination)
        {
            long copied_bytes = 0;
            Move(source, destination, ref copied_bytes);
        }

        /// <summary>
        /// Mirrors Copy, but moves files and then tries to remove each source folder once its files
        /// are gone.
        /// </summary>
        private void Move(string[] source, string destination, ref long copied_bytes)
        {
            if (source == null || source.Length == 0 || string.IsNullOrEmpty(destination) || backgroundWorker1.CancellationPending)
            {
                return;
            }

            bool bPathCreated = true;
            try
            {
                if (!Directory.Exists(destination))
                {
                    Directory.CreateDirectory(destination);
                }
            }
            catch (UnauthorizedAccessException)
            {
                bPathCreated = false;
            }
            catch (ArgumentNullException)
            {
                bPathCreated = false;
            }
            catch (PathTooLongException)
            {
                bPathCreated = false;
            }
            catch (IOException)
            {
                bPathCreated = false;
            }

            if(bPathCreated)
            {
                foreach(string item in source)
                {
                    try
                    {
                        if (backgroundWorker1.CancellationPending)
                        {
                            break;
                        }

                        if (File.Exists(item))
                        {
                            // File
                            FileInfo fi = new FileInfo(item);
                            if (fi.Exists)
                            {
                                copied_bytes = copied_bytes + fi.Length;
                                string destFile = Path.Combine(destination, fi.Name);

                                // Update progress bar
                                int progress = total_bytes > 0 ? Convert.ToInt32(100 * copied_bytes / total_bytes) : 100;
                                // Caps the value at 100 when the counted bytes exceed total_bytes,
                                // for example when a file grew after Init measured it: 100*450/400
                                // = 112 becomes 100.
                                progress = (progress > 99 ? 100 : progress);
                                this.backgroundWorker1.ReportProgress(progress,
                                    new NamePair(fi.FullName, destFile));

                                File.Move(item, destFile);
                            }
                        }
                        else if (Directory.Exists(item))
                        {
                            // Any exception in this folder branch other than those logged below is
                            // swallowed by the empty catch, and the loop goes on with the next
                            // item.
                            try
                            {
                                DirectoryInfo di = new DirectoryInfo(item);

                                List<string> lstItems = new List<string>();
                                lstItems.AddRange(Directory.GetDirectories(item, ResourceLoader.ResolveString(520480692), SearchOption.TopDirectoryOnly));
                                lstItems.AddRange(Directory.GetFiles(item));

                                // A folder with no listed entries is not recursed into, so no
                                // counterpart is created for it at the destination.
                                if (lstItems.Count > 0)
                                {
                                    Move(lstItems.ToArray(), Path.Combine(destination, di.Name), ref copied_bytes);
                                }

                                // Only files are checked here. Directory.Delete is non-recursive,
                                // so a folder that still holds subfolders throws IOException,
                                // which is logged and leaves the folder in place.
                                if (Directory.GetFiles(item).Length == 0)
                                {
                                    try
                                    {
                                        Directory.Delete(item);
                                    }
                                    catch (IOException ioex)
                                    {
                                        Trace.TraceError(string.Format(ResourceLoader.ResolveString(520480766), item,ioex.ToString()));
                                    }
                                    catch (UnauthorizedAccessException uaex)
                                    {
                                        Trace.TraceError(string.Format(ResourceLoader.ResolveString(520480766), item, uaex.ToString()));
                                    }
                                }
                            }
                            catch { }
                        }
                    }
                    catch (UnauthorizedAccessException e)
                    {
                        Trace.TraceError(string.Format(ResourceLoader.ResolveString(520480700), e.ToString()));
                    }
                    catch (SecurityException e)
                    {
                        Trace.TraceError(string.Format(ResourceLoader.ResolveString(520480700), e.ToString()));
                    }
                }
            }
        }
        #endregion

        #region BackgroundWorker
        /// <summary>
        /// Runs on the worker thread and reaches the UI only through ReportProgress; a Mode other
        /// than Move or Copy does nothing, so the worker completes at once.
        /// </summary>
        private void OnDoWork(object sender, DoWorkEventArgs e)
        {
            if (this.Mode == Mode.Move)
            {
                Move(sourceItem, destName);
            }
            else if(this.Mode == Mode.Copy)
            {
                Copy(sourceItem, destName);
            }
        }
        #endregion

        #region Utilities
        /// <summary>
        /// For a deep or long path returns a shortened display path made of the root,
        /// a common subdirectory, the parent folder name and the item name;
        /// otherwise returns an empty string.
        /// </summary>
        /// <param name="theFullname">Windows explorer file/folder fullname</param>
        /// <returns></returns>
        private string GetNoShortName(string theFullname)
        {
            string theNoShortName = String.Empty;

            FileInfo fi = new FileInfo(theFullname);
            DirectoryInfo parentDi = fi.Directory;

            int l = 0; // level along the path
            // Counts the folders between the file's folder and the top-level folder under the
            // root. For C:\a\b\c\d\e\f.txt it climbs e→d→c→b→a, giving l = 4, and stops at a
            // because a's parent is the root.
            while (parentDi.Parent != null && parentDi.Parent.Name != parentDi.Root.Name)
            {
                l++;
                parentDi = parentDi.Parent;
            }
            // Paths more than three levels deep or longer than 100 characters become root + a
            // resolved fixed segment + the file's folder + the file name. Anything shorter returns
            // the empty string, which blanks the label.
            if (l > 3 || fi.FullName.Length > 100)
            {
                theNoShortName = Path.Combine(parentDi.Root.Name, ResourceLoader.ResolveString(520475762));
                theNoShortName = Path.Combine(theNoShortName, fi.Directory.Name);
                theNoShortName = Path.Combine(theNoShortName, fi.Name);
            }

            return theNoShortName;
        }
        #endregion

        #region Windows.Forms Generated Code
        /// <summary>
        /// Setting WorkerReportsProgress and WorkerSupportsCancellation enables ReportProgress and
        /// CancelAsync. ProgressChanged runs on the thread that started the worker and casts every
        /// UserState to NamePair, which both report calls pass. RunWorkerCompleted closes the form
        /// whether the walk finished, stopped on cancel, or threw.
        /// </summary>
        private void InitializeComponent()
        {
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.lblTitle = new System.Windows.Forms.Label();
            this.sourceLabel = new System.Windows.Forms.Label();
            this.destinationLabel = new System.Windows.Forms.Label();
            this.source = new System.Windows.Forms.Label();
            this.destination = new System.Windows.Forms.Label();
            this.SuspendLayout();

            this.backgroundWorker1.WorkerReportsProgress = true;
            this.backgroundWorker1.WorkerSupportsCancellation = true;
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.OnDoWork);
            this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler((sender,e) =>
            {
                this.Close();
            });
            this.backgroundWorker1.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler((sender, e) =>
            {

                this.Value = e.ProgressPercentage;
                NamePair sourceToDest = e.UserState as NamePair;
                this.source.Text = this.GetNoShortName(sourceToDest.GetFirst());
                this.destination.Text = this.GetNoShortName(sourceToDest.GetSecond());
            });

            this.lblTitle.AutoSize = true;
            this.lblTitle.Location = new System.Drawing.Point(9, 9);
            this.lblTitle.Name = ResourceLoader.ResolveString(520480570);
            this.lblTitle.Size = new System.Drawing.Size(37, 13);
            this.lblTitle.TabIndex = 2;
            this.lblTitle.Text = ResourceLoader.ResolveString(520480060);

            this.sourceLabel.AutoSize = true;
            this.sourceLabel.Location = new System.Drawing.Point(9, 33);
            this.sourceLabel.Name = ResourceLoader.ResolveString(520480522);
            this.sourceLabel.Size = new System.Drawing.Size(33, 13);
            this.sourceLabel.TabIndex = 3;
            this.sourceLabel.Text = ResourceLoader.ResolveString(520480540);

            this.destinationLabel.AutoSize = true;
            this.destinationLabel.Location = new System.Drawing.Point(9, 56);
            this.destinationLabel.Name = ResourceLoader.ResolveString(520480608);
            this.destinationLabel.Size = new System.Drawing.Size(23, 13);
            this.destinationLabel.TabIndex = 4;
            this.destinationLabel.Text = ResourceLoader.ResolveString(520480628);

            this.source.Location = new System.Drawing.Point(48, 33);
            this.source.Name = ResourceLoader.ResolveString(520480634);
            this.source.Size = new System.Drawing.Size(256, 15);
            this.source.TabIndex = 5;
            this.source.Text = ResourceLoader.ResolveString(520480586);

            this.destination.Location = new System.Drawing.Point(48, 56);
            this.destination.Name = ResourceLoader.ResolveString(520480605);
            this.destination.Size = new System.Drawing.Size(256, 15);
            this.destination.TabIndex = 6;
            this.destination.Text = ResourceLoader.ResolveString(520480936);

            this.ClientSize = new System.Drawing.Size(330, 137);
            this.Controls.Add(this.source);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.sourceLabel);
            this.Controls.Add(this.destinationLabel);
            this.Controls.Add(this.destination);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = ResourceLoader.ResolveString(520480902);
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Cancel += new System.ComponentModel.CancelEventHandler(this.OnCancel);
            this.Controls.SetChildIndex(this.destination, 0);
            this.Controls.SetChildIndex(this.destinationLabel, 0);
            this.Controls.SetChildIndex(this.sourceLabel, 0);
            this.Controls.SetChildIndex(this.lblTitle, 0);
            this.Controls.SetChildIndex(this.source, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Disposes the components container when disposing and it exists, then lets the base form
        /// dispose its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

    }
}
