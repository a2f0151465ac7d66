/*
 * Provides a small dialog for removing installed agents from a folder that the user types in or
 * picks from the network browser. The browse button fills the path box. The Ok button reads that
 * path and runs three uninstall-and-delete steps in a fixed order: collector, archiver, then
 * NetSession agent. Each step builds its own InstallAgentHelper from the path text, calls
 * Uninstall and then deletes a folder through RemoveDirectory, with errors written to the trace
 * log.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using PrivaLio;

public sealed class AgentInstallForm : Form
{
    #region Fields

    private Button btnBrowse;
    private Label lblCollectionDir;
    private TextBox tbCollectionPath;

    private Button btnOk;

    /// <summary>
    /// A single browser instance is reused on every click, and its Title and Flags are set again
    /// before each ShowDialog.
    /// </summary>
    private FolderBrowser _oBrowser = new FolderBrowser();

    private System.ComponentModel.IContainer components = null;

    #endregion

    #region Constructors

    /// <summary>
    /// Конструктор класса
    /// </summary>
    public AgentInstallForm()
    {
        this.InitializeComponent();
    }
    #endregion

    #region Private methods

    /// <summary>
    /// Opens the browser rooted at the network folder in computer-browsing mode. If the selection
    /// has a file-system path, that path fills the box; otherwise its display name does, as when a
    /// computer rather than a folder is picked. Any exception is swallowed and the box is left
    /// unchanged.
    /// </summary>
    private void BtnBrowse_Click(object sender, EventArgs e)
    {
        try
        {
            this._oBrowser.Title = BrowseTexts.BrowserTitle();
            this._oBrowser.Flags = BrowseFlags.BIF_BROWSEFORCOMPUTER;

            if (this._oBrowser.ShowDialog(this, CsIdl.CSIDL_NETWORK) == DialogResult.OK)
            {
                if (!String.IsNullOrEmpty(this._oBrowser.DirectoryPath))
                {
                    this.tbCollectionPath.Text = this._oBrowser.DirectoryPath;
                }
                else
                {
                    this.tbCollectionPath.Text = this._oBrowser.DisplayName;
                }
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Only a failure in the archiver step stops the handler, after showing the error. Failures in
    /// the collector and NetSession steps are only traced, and the completion message is shown
    /// afterwards either way.
    /// </summary>
    private void BtnOk_Click(object sender, EventArgs e)
    {
        AgentsHelper.InstallAgentHelper oInstallHelper;
        Exception oException;

        // Trim removes backslashes from both ends, so "C:\Agents\" becomes "C:\Agents" before
        // RemoveDirectory adds its own separators; the helpers still receive the untrimmed text.
        string sDirectory = this.tbCollectionPath.Text.Trim('\\');

        try
        {
            oInstallHelper = new AgentsHelper.InstallAgentHelper(this.tbCollectionPath.Text, AgentsHelper.AgentCollector);

            oInstallHelper.Uninstall();

            this.RemoveDirectory(sDirectory, AgentsHelper.AgentArchiver, AgentsHelper.AgentCollector);
        }
        catch (Exception exception)
        {
            oException = exception;

            System.Diagnostics.Trace.TraceError("Не удолось деинсталировать агента анализатора из папки: " + sDirectory + ". Ошибка" + oException.ToString());
        }

        try
        {
            oInstallHelper = new AgentsHelper.InstallAgentHelper(this.tbCollectionPath.Text, AgentsHelper.AgentArchiver);

            oInstallHelper.Uninstall();

            this.RemoveDirectory(sDirectory, AgentsHelper.AgentArchiver, AgentsHelper.AgentArchiver);
        }
        catch (Exception exception)
        {
            oException = exception;

            System.Diagnostics.Trace.TraceError("Не удолось деинсталировать агента сбора из папки: " + sDirectory + ". Ошибка" + oException.ToString());
            MessageBox.Show(oException.Message, FSCRLib.ResourcesEx.STR_LORVERA_FSCR_NA65, MessageBoxButtons.OK, MessageBoxIcon.Error);
            return;
        }


        try
        {
            oInstallHelper = new AgentsHelper.InstallAgentHelper(this.tbCollectionPath.Text, AgentsHelper.AgentNetSessonCollector);

            oInstallHelper.Uninstall();

            // With an empty id the path ends in a separator, so "C:\Agents" gives "C:\Agents\" +
            // AgentArchiver + "\", and the whole archiver folder is deleted recursively.
            this.RemoveDirectory(sDirectory, AgentsHelper.AgentArchiver, string.Empty);
        }
        catch (Exception exception)
        {
            oException = exception;

            System.Diagnostics.Trace.TraceError("Не удолось деинсталировать агента NetSession из папки: " + sDirectory + ". Ошибка" + oException.ToString());
        }

        Trace.TraceInformation("Удолось деинсталировать агента сбора. Папка инсталяции: " + sDirectory);
        MessageBox.Show(String.Format("Агенты успешно удалены из папки: {0}", this.tbCollectionPath.Text), FSCRLib.ResourcesEx.STR_LORVERA_FSCR_NA65, MessageBoxButtons.OK, MessageBoxIcon.None);
    }

    /// <summary>
    /// Joins directory, agent and id with backslashes and deletes the result recursively. A failure
    /// is traced and not rethrown, so the calling step goes on as if the folder had been removed.
    /// </summary>
    private void RemoveDirectory(string sDirectory, string sAgent, string sAgentId)
    {
        Exception oException;

        string sPath = sDirectory
            + "\\" + sAgent
            + "\\" + sAgentId;

        try
        {
            Directory.Delete(sPath, true);
        }
        catch (Exception exception)
        {
            oException = exception;

            Trace.TraceError("Не удалось удалить папку: " + sPath + ". Ошибка: " + oException.ToString());
        }
    }

    #endregion

    #region System Methods

    /// <summary>
    /// Clean up any resources being used.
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

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AgentInstallForm));
        this.btnBrowse = new System.Windows.Forms.Button();
        this.lblCollectionDir = new System.Windows.Forms.Label();
        this.tbCollectionPath = new System.Windows.Forms.TextBox();
        this.btnOk = new System.Windows.Forms.Button();
        this.SuspendLayout();
        // 
        // btnBrowse
        // 
        this.btnBrowse.Location = new System.Drawing.Point(292, 32);
        this.btnBrowse.Name = "btnBrowse";
        this.btnBrowse.Size = new System.Drawing.Size(26, 23);
        this.btnBrowse.TabIndex = 8;
        this.btnBrowse.Text = "...";
        this.btnBrowse.UseVisualStyleBackColor = true;
        this.btnBrowse.Click += new System.EventHandler(this.BtnBrowse_Click);
        // 
        // lblCollectionDir
        // 
        this.lblCollectionDir.AutoSize = true;
        this.lblCollectionDir.Location = new System.Drawing.Point(12, 18);
        this.lblCollectionDir.Name = "lblCollectionDir";
        this.lblCollectionDir.Size = new System.Drawing.Size(215, 13);
        this.lblCollectionDir.TabIndex = 5;
        this.lblCollectionDir.Text = "Путь к файлам установки агента сбора:";
        // 
        // tbCollectionPath
        // 
        this.tbCollectionPath.Location = new System.Drawing.Point(15, 34);
        this.tbCollectionPath.Name = "tbCollectionPath";
        this.tbCollectionPath.Size = new System.Drawing.Size(268, 20);
        this.tbCollectionPath.TabIndex = 7;
        // 
        // btnOk
        // 
        this.btnOk.Location = new System.Drawing.Point(243, 70);
        this.btnOk.Name = "btnOk";
        this.btnOk.Size = new System.Drawing.Size(75, 23);
        this.btnOk.TabIndex = 9;
        this.btnOk.Text = "Ок";
        this.btnOk.UseVisualStyleBackColor = true;
        this.btnOk.Click += new System.EventHandler(this.BtnOk_Click);
        // 
        // ConfigForm
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(330, 106);
        this.Controls.Add(this.btnOk);
        this.Controls.Add(this.btnBrowse);
        this.Controls.Add(this.lblCollectionDir);
        this.Controls.Add(this.tbCollectionPath);
        this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
        this.Name = "ConfigForm";
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        this.Text = "Удаление агента...";
        this.ResumeLayout(false);
        this.PerformLayout();

    }

    #endregion
}
