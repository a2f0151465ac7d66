/*
 * Shows a window where the user picks a folder of event log files and a metadata storage folder,
 * lists the found files in a grid with a checkbox each, and on Start hands the checked files to a
 * worker thread that runs LogImporter. Before starting, it builds a new server session from the
 * newest stored session and fixes the task settings. The list eventLogs and the grid rows share
 * one index order: row i shows file eventLogs[i], and the start handler relies on this. A second
 * thread steps the progress bar while the worker runs, then restores the controls. Stop aborts the
 * worker.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace FSCRBackupLogImporter
{
	public class Blim : Form
	{
		private string dataPath;
		/// <summary>
		/// Kept in step with the metadata text box. The start handler reads it as the storage path.
		/// </summary>
		private string metadataPath;
		/// <summary>
		/// Holds the full paths of the listed files, in grid row order. It is replaced on each
		/// directory change.
		/// </summary>
		private List<string> eventLogs = new List<string>();
		/// <summary>
		/// Set by the start handler. TrackProgress polls it and Stop aborts it.
		/// </summary>
		private ImportThread importThread;

		private System.ComponentModel.IContainer components;
		private TextBox textBoxDataPath;
		private Label labelDataPath;
		private Button buttonDataPathBrowse;
		private DataGridView dataGridViewFilesList;
		private Button buttonStartImport;
		private Label labelListOfFiles;
		private FolderBrowserDialog folderBrowserDialog;
		private Button buttonMetaDataPathBrowse;
		private Label labelMetaDataPath;
		private TextBox textBoxMetaDataPath;
		private ProgressBar progressBarIndicator;
		private Button buttonStopImport;
		private DataGridViewTextBoxColumn fileName;
		private DataGridViewCheckBoxColumn LogSelected;

		public Blim()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Fill out grid with list of log files in selected directory.
		/// </summary>
		/// <param name="path">Directory path</param>
		private void DisplayLogFiles(string path)
		{
			// Clearing first means that if GetFiles throws, the grid is rebuilt empty instead of
			// showing files from the old folder.
			eventLogs.Clear();
			try
			{
				eventLogs = new List<string>(Directory.GetFiles(path.Trim(), Resource1.EvtxLogExt));
				FSCRLib.Tracer.TraceFormatInfo(Resource1.File__0__in__1__, eventLogs.Count, path);
			}
			catch (Exception ex)
			{
				FSCRLib.Tracer.TraceFormatInfo(Constants.PathNotFound, path, ex);
			}
			{
				dataGridViewFilesList.Rows.Clear();

				foreach (string e in eventLogs)
				{
					DataGridViewRow row;
					DataGridViewTextBoxCell dataCellFilename = new DataGridViewTextBoxCell();
					// The grid shows only the file name. The full path stays in eventLogs at the
					// same index.
					dataCellFilename.Value = new FileInfo(e).Name;
					DataGridViewCheckBoxCell dataCellSelectionFlag = new DataGridViewCheckBoxCell();
					// Every listed file starts checked.
					dataCellSelectionFlag.Value = true;
					row = new DataGridViewRow();
					row.Cells.Add(dataCellFilename);
					row.Cells.Add(dataCellSelectionFlag);
					dataGridViewFilesList.Rows.Add(row);
				}
			}
		}

		private void ButtonStartImport_Click(object sender, EventArgs e)
		{
            FSCRLib.Tracer.TraceFormatInfo(Resource1.Preparing_session_storage__0__, metadataPath);

            FSCRLib.ServerSessions.ServerSessionHelper ssh = new FSCRLib.ServerSessions.ServerSessionHelper(true, new FSCRLib.ServerAnalysis.ErrorTracer());
			// Copied into a List so it can be sorted in place.
			List<FSCRLib.ServerSessions.Version2.ServerSession> serverSessions = new List<FSCRLib.ServerSessions.Version2.ServerSession>(ssh.GetServerSessions(metadataPath));
			FSCRLib.Tracer.TraceFormatInfo(Resource1.Trying_to_load_server_sessions__0__, serverSessions.Count);

			if (serverSessions.Count == 0)
			{
				MessageBox.Show(FSCRLib.Properties.Resources36.PleaseSpecifyCorrectFileServerStoreDataPath);
				return;
			}

			//Take the latest version of the server session info as the node to process logs
			serverSessions.Sort();
			// Relies on ServerSession's own ordering. After sorting, the element at Count - 1
			// sorts last; with three sessions, that is index 2.
			FSCRLib.ServerSessions.Version2.ServerSession latestSession = serverSessions[serverSessions.Count - 1];

			List<string> paths = new List<string>();
			paths.Clear();
			foreach (DataGridViewRow row in dataGridViewFilesList.Rows)
			{
				// Cell 1 is the checkbox column. A checked row at index 2 adds eventLogs[2], the
				// third file found.
				if (!(bool)row.Cells[1].Value)
					continue;
				paths.Add(eventLogs[dataGridViewFilesList.Rows.IndexOf(row)]);
			}

			if (paths.Count == 0)
			{
				MessageBox.Show(FSCRLib.Properties.Resources36.PleaseSpecifyAtLeastOneLogFile);
				return;
			}

			FSCRLib.Tracer.TraceFormatInfo(Constants.SelectedLogsCount, paths.Count);

			//Create server session object
			FSCRLib.ServerSessions.Version2.ServerSession session = new FSCRLib.ServerSessions.Version2.ServerSession();
			// The worker gets a fresh session carrying the node and share paths, not latestSession
			// itself.
			session.Node = latestSession.Node;
			foreach (FSCRLib.ShareAnalysis.SharePath sp in latestSession.SharePaths)
			{
				session.SharePaths.Add(sp);
			}

			FSCRLib.Tracer.TraceFormatInfo(Constants.NodeInfo, FSCRLib.Funcs.XmlSerialize(session.Node));

			FSCRLib.TaskInfo.Version2.CTaskInfo tmp = new FSCRLib.TaskInfo.Version2.CTaskInfo();
			tmp.IsFilterTopLevel = false;
			tmp.ReportOptions = FSCRLib.TaskInfo.ReportOptions.Changes |
								FSCRLib.TaskInfo.ReportOptions.FailedChanges |
								FSCRLib.TaskInfo.ReportOptions.Access |
								FSCRLib.TaskInfo.ReportOptions.FailedAccess;
			tmp.ProcMode = FSCRLib.TaskInfo.ProcessingMode.EventLogOnly;
			tmp.UseAgent = false;
			
			// The grid and Start stay locked while the import runs. TrackProgress unlocks them
			// when the worker ends.
			dataGridViewFilesList.Enabled = false;
			buttonStartImport.Enabled = false;
			buttonStopImport.Enabled = true;

			// The tracker starts before the worker. Its loop condition covers the worker's
			// unstarted state, so it does not exit early.
			Thread progressTrackerThread = new Thread(TrackProgress);
			importThread = new ImportThread(paths, metadataPath, session, tmp, this);
			progressTrackerThread.Start();
			importThread.Start();

		}

		/// <summary>
		/// Callback method for progress bar.
		/// </summary>
		private void TrackProgress()
		{
			while (importThread.IsUnstarted || importThread.IsAlive)
			{
				// Invoke runs the update on the UI thread, because the tracker thread must not
				// touch controls directly.
				Invoke(new MethodInvoker(delegate
				{
					
					// The bar wraps: at Maximum it resets to Minimum and then steps once. With the
					// default range 0 to 100, it cycles 1 through 100, one step per second.
					if (progressBarIndicator.Value == progressBarIndicator.Maximum)
					{
						progressBarIndicator.Value = progressBarIndicator.Minimum;
					}
		
					progressBarIndicator.Value++;
					progressBarIndicator.Refresh();
				}));
				Thread.Sleep(1000);
			}
			// The bar shows full for one second, then resets, and the buttons and grid are
			// restored for a new run.
			Invoke(new MethodInvoker(delegate { progressBarIndicator.Value = progressBarIndicator.Maximum; }));
			Thread.Sleep(1000);
			Invoke(new MethodInvoker(delegate {
													progressBarIndicator.Value = progressBarIndicator.Minimum;
													buttonStartImport.Enabled = true;
													buttonStopImport.Enabled = false;
													dataGridViewFilesList.Enabled = true;
												}
							));
		}

		private void TextBoxMetaDataPathTextChanged(object sender, EventArgs e)
		{
			// Also fires when the browse button writes the chosen folder into the text box.
			metadataPath = textBoxMetaDataPath.Text;
		}

		private void ButtonStopImport_Click(object sender, EventArgs e)
		{
			FSCRLib.Tracer.TraceFormatInfo(Resource1.Stop_requested);
			// Once the worker is no longer alive, TrackProgress's loop ends and it restores the
			// controls.
			importThread.Abort();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region InitializeComponent
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Blim));
			this.textBoxDataPath = new System.Windows.Forms.TextBox();
			this.labelDataPath = new System.Windows.Forms.Label();
			this.buttonDataPathBrowse = new System.Windows.Forms.Button();
			this.dataGridViewFilesList = new System.Windows.Forms.DataGridView();
			this.fileName = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.LogSelected = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.buttonStartImport = new System.Windows.Forms.Button();
			this.labelListOfFiles = new System.Windows.Forms.Label();
			this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
			this.buttonMetaDataPathBrowse = new System.Windows.Forms.Button();
			this.labelMetaDataPath = new System.Windows.Forms.Label();
			this.textBoxMetaDataPath = new System.Windows.Forms.TextBox();
			this.progressBarIndicator = new System.Windows.Forms.ProgressBar();
			this.buttonStopImport = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.dataGridViewFilesList)).BeginInit();
			this.SuspendLayout();
			// 
			// textBoxDataPath
			// 
			this.textBoxDataPath.Location = new System.Drawing.Point(10, 25);
			this.textBoxDataPath.Name = "textBoxDataPath";
			this.textBoxDataPath.Size = new System.Drawing.Size(392, 20);
			this.textBoxDataPath.TabIndex = 0;
			this.textBoxDataPath.TextChanged += delegate { dataPath = textBoxDataPath.Text; DisplayLogFiles(dataPath); };	//inline method
			// 
			// labelDataPath
			// 
			this.labelDataPath.AutoSize = true;
			this.labelDataPath.Location = new System.Drawing.Point(10, 9);
			this.labelDataPath.Name = "labelDataPath";
			this.labelDataPath.Size = new System.Drawing.Size(165, 13);
			this.labelDataPath.TabIndex = 1;
			this.labelDataPath.Text = "Path to data (session) storage :";
			// 
			// buttonDataPathBrowse
			// 
			this.buttonDataPathBrowse.Location = new System.Drawing.Point(408, 23);
			this.buttonDataPathBrowse.Name = "buttonDataPathBrowse";
			this.buttonDataPathBrowse.Size = new System.Drawing.Size(75, 23);
			this.buttonDataPathBrowse.TabIndex = 2;
			this.buttonDataPathBrowse.Text = "Browse";
			this.buttonDataPathBrowse.UseVisualStyleBackColor = true;
			this.buttonDataPathBrowse.Click += delegate { if (folderBrowserDialog.ShowDialog(this) == DialogResult.OK) { dataPath = folderBrowserDialog.SelectedPath; textBoxDataPath.Text = dataPath; } };	//inline method
			// 
			// dataGridViewFilesList
			// 
			this.dataGridViewFilesList.AllowUserToAddRows = false;
			this.dataGridViewFilesList.AllowUserToDeleteRows = false;
			this.dataGridViewFilesList.AllowUserToResizeColumns = false;
			this.dataGridViewFilesList.AllowUserToResizeRows = false;
			this.dataGridViewFilesList.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dataGridViewFilesList.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.fileName,
            this.LogSelected});
			this.dataGridViewFilesList.Location = new System.Drawing.Point(10, 122);
			this.dataGridViewFilesList.Name = "dataGridViewFilesList";
			this.dataGridViewFilesList.RowHeadersVisible = false;
			this.dataGridViewFilesList.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
			this.dataGridViewFilesList.Size = new System.Drawing.Size(473, 166);
			this.dataGridViewFilesList.TabIndex = 6;
			// 
			// fileName
			// 
			this.fileName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.fileName.HeaderText = Constants.FileNameCaption;
			this.fileName.Name = Constants.FileNameCaption;
			this.fileName.ReadOnly = true;
			// 
			// LogSelected
			// 
			this.LogSelected.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			this.LogSelected.HeaderText = Constants.Selected;
			this.LogSelected.Name = Constants.Selected;
			this.LogSelected.Width = 42;
			// 
			// buttonStartImport
			// 
			this.buttonStartImport.Location = new System.Drawing.Point(327, 294);
			this.buttonStartImport.Name = "buttonStartImport";
			this.buttonStartImport.Size = new System.Drawing.Size(75, 23);
			this.buttonStartImport.TabIndex = 8;
			this.buttonStartImport.Text = "Start";
			this.buttonStartImport.UseVisualStyleBackColor = true;
			this.buttonStartImport.Click += new System.EventHandler(this.ButtonStartImport_Click);
			// 
			// labelListOfFiles
			// 
			this.labelListOfFiles.AutoSize = true;
			this.labelListOfFiles.Location = new System.Drawing.Point(10, 106);
			this.labelListOfFiles.Name = "labelListOfFiles";
			this.labelListOfFiles.Size = new System.Drawing.Size(131, 13);
			this.labelListOfFiles.TabIndex = 12;
			this.labelListOfFiles.Text = "Data to import (evtx only) :";
			// 
			// buttonMetaDataPathBrowse
			// 
			this.buttonMetaDataPathBrowse.Location = new System.Drawing.Point(408, 72);
			this.buttonMetaDataPathBrowse.Name = "buttonMetaDataPathBrowse";
			this.buttonMetaDataPathBrowse.Size = new System.Drawing.Size(75, 23);
			this.buttonMetaDataPathBrowse.TabIndex = 15;
			this.buttonMetaDataPathBrowse.Text = "Browse";
			this.buttonMetaDataPathBrowse.UseVisualStyleBackColor = true;
			this.buttonMetaDataPathBrowse.Click += delegate { if (folderBrowserDialog.ShowDialog(this) == DialogResult.OK) { metadataPath = folderBrowserDialog.SelectedPath; textBoxMetaDataPath.Text = metadataPath; } };
			// 
			// labelMetaDataPath
			// 
			this.labelMetaDataPath.AutoSize = true;
			this.labelMetaDataPath.Location = new System.Drawing.Point(10, 58);
			this.labelMetaDataPath.Name = "labelMetaDataPath";
			this.labelMetaDataPath.Size = new System.Drawing.Size(144, 13);
			this.labelMetaDataPath.TabIndex = 14;
			this.labelMetaDataPath.Text = "Path to metadata storage :";
			// 
			// textBoxMetaDataPath
			// 
			this.textBoxMetaDataPath.Location = new System.Drawing.Point(10, 74);
			this.textBoxMetaDataPath.Name = "textBoxMetaDataPath";
			this.textBoxMetaDataPath.Size = new System.Drawing.Size(392, 20);
			this.textBoxMetaDataPath.TabIndex = 13;
			this.textBoxMetaDataPath.TextChanged += new System.EventHandler(this.TextBoxMetaDataPathTextChanged);
			// 
			// progressBarIndicator
			// 
			this.progressBarIndicator.Location = new System.Drawing.Point(13, 294);
			this.progressBarIndicator.Name = "progressBarIndicator";
			this.progressBarIndicator.Size = new System.Drawing.Size(131, 23);
			this.progressBarIndicator.TabIndex = 16;
			// 
			// buttonStopImport
			// 
			this.buttonStopImport.Enabled = false;
			this.buttonStopImport.Location = new System.Drawing.Point(406, 294);
			this.buttonStopImport.Name = "buttonStopImport";
			this.buttonStopImport.Size = new System.Drawing.Size(75, 23);
			this.buttonStopImport.TabIndex = 17;
			this.buttonStopImport.Text = "Stop";
			this.buttonStopImport.UseVisualStyleBackColor = true;
			this.buttonStopImport.Click += new System.EventHandler(this.ButtonStopImport_Click);
			// 
			// Blim
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(493, 322);
			this.Controls.Add(this.buttonStopImport);
			this.Controls.Add(this.progressBarIndicator);
			this.Controls.Add(this.buttonMetaDataPathBrowse);
			this.Controls.Add(this.labelMetaDataPath);
			this.Controls.Add(this.textBoxMetaDataPath);
			this.Controls.Add(this.labelListOfFiles);
			this.Controls.Add(this.buttonStartImport);
			this.Controls.Add(this.dataGridViewFilesList);
			this.Controls.Add(this.buttonDataPathBrowse);
			this.Controls.Add(this.labelDataPath);
			this.Controls.Add(this.textBoxDataPath);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximumSize = new System.Drawing.Size(499, 348);
			this.MinimumSize = new System.Drawing.Size(499, 348);
			this.Name = "Blim";
			this.Text = "Backup Log Importer";
			((System.ComponentModel.ISupportInitialize)(this.dataGridViewFilesList)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Runs the import of the selected log files on a worker thread.
		/// </summary>
		private sealed class ImportThread : FSCRLib.Impl.ThreadWrapper
		{
			/// <summary>
			/// These fields are captured on the UI thread when Start is clicked. The owner control
			/// is passed through to the importer.
			/// </summary>
			private FSCRLib.TaskInfo.Version2.CTaskInfo taskInfo;
			private FSCRLib.ServerSessions.Version2.ServerSession session;
			private List<string> logFiles;
			private string storagePath;
			private Control owner;

			public ImportThread(List<string> logFiles, string storagePath, FSCRLib.ServerSessions.Version2.ServerSession session, FSCRLib.TaskInfo.Version2.CTaskInfo taskInfo, Control owner)
			{
				this.session = session;
				this.taskInfo = taskInfo;
				this.storagePath = storagePath;
				this.logFiles = logFiles;
				this.owner = owner;
			}

			/// <summary>
			/// Any exception from the import is traced here rather than leaving the worker thread.
			/// </summary>
			protected override void ThreadRun()
			{
				LogImporter importer = new LogImporter();
				try
				{
					FSCRLib.Tracer.TraceFormatInfo("Import started.");
					importer.ProcessLogFiles(logFiles, storagePath, session, taskInfo, owner);
					FSCRLib.Tracer.TraceFormatInfo("Import finished.");
				}
				catch (Exception ex)
				{
					FSCRLib.Tracer.TraceFormatInfo("Import failed: {0}", ex);
				}
			}
		}

	}
}
