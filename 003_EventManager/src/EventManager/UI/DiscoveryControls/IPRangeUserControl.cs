/*
 * User control that edits one IP range to include plus a list of ranges to exclude, and packages
 * them as an IPRangeSource. Initialize loads the start and end addresses into the two address
 * boxes and copies the exclusion list. The Exceptions button passes that list to an exceptions
 * dialog and keeps the dialog's list only when it returns OK. Source builds a new source object
 * from the boxes on every read. ValidateSource checks that object, then asks the user to confirm a
 * range whose end minus start is 65792 or more.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Security;
using System.Windows.Forms;
using System.Collections.Generic;
using EventManager.Utilities;

namespace EventManager.UI.DiscoveryControls
{
   public class IPRangeUserControl : System.Windows.Forms.UserControl, ISourceValidatable
	{
		private Button exceptions_button;
      private sessioninterfaces.DiscoveryControls.IPAddressControl txtTo;
      private System.Windows.Forms.Label lblTo;
      private sessioninterfaces.DiscoveryControls.IPAddressControl txtFrom;
      private System.Windows.Forms.Label lblFrom;
      /// <summary>
      /// This exclusion list is shared by Initialize, the Exceptions dialog and Source. It is
      /// replaced as a whole rather than edited in place.
      /// </summary>
      private List<sessioninterfaces.ComputerCollectionTypes.IPRange> ipRanges = new List<sessioninterfaces.ComputerCollectionTypes.IPRange>();
		private System.ComponentModel.IContainer components = null;

      public IPRangeUserControl()
		{
			InitializeComponent();
		}

      public void Initialize(sessioninterfaces.ComputerCollectionTypes.IPRangeSource source)
      {
         byte[] from = source.IncludeRange.StartIP.ToBytes();
         byte[] to = source.IncludeRange.EndIP.ToBytes();
         txtFrom.SetAddressBytes(from);
         txtTo.SetAddressBytes(to);
         // GetRange(0, Count) makes a shallow copy, so editing this list does not alter the
         // caller's list. A null list becomes an empty one.
         ipRanges = source.ExcludeRanges == null ?
            new List<sessioninterfaces.ComputerCollectionTypes.IPRange>() : source.ExcludeRanges.GetRange(0, source.ExcludeRanges.Count);
      }

      public sessioninterfaces.ComputerCollectionTypes.SharedObjectSource Source
      {
         get
         {
            // The list is copied again, so the returned source does not share the control's list.
            sessioninterfaces.ComputerCollectionTypes.SharedObjectSource source = new sessioninterfaces.ComputerCollectionTypes.IPRangeSource(
                BuildIncludeRange(), ipRanges.GetRange(0, ipRanges.Count));
            return source;
         }
      }

      public bool ValidateSource()
      {
         string error = string.Empty;
         if (!Source.Validate(out error))
         {
            MessageBox.Show(error, ResourceStrings.GetString07(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
            return false;
         }

         // This is reached only when the source is valid. A range that is too wide is still
         // accepted if the user answers Yes.
         if (!ValidateRangeSize(65792u))
            return false;

         return true;
      }

      public bool ValidateRangeSize(uint max)
      {
         // Each read of Source builds a new object. The as-cast relies on the getter always
         // returning an IPRangeSource, which it does.
         uint startIp = (Source as sessioninterfaces.ComputerCollectionTypes.IPRangeSource).IncludeRange.StartIP.Value;
         uint endIp = (Source as sessioninterfaces.ComputerCollectionTypes.IPRangeSource).IncludeRange.EndIP.Value;

         bool valid = endIp - startIp < max;
         if (!valid)
         {
            DialogResult result = MessageBox.Show(Messages.GetMessage089(), ResourceStrings.GetString07(),
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            valid = result == DialogResult.Yes;
         }
         return valid;
      }

      private sessioninterfaces.ComputerCollectionTypes.IPRange BuildIncludeRange()
      {
         sessioninterfaces.ComputerCollectionTypes.IPRange range = new sessioninterfaces.ComputerCollectionTypes.IPRange(
             txtFrom.GetAddressBytes(), txtTo.GetAddressBytes());

         return range;
      }

      private void IPAddressControl_KeyUp(object sender, KeyEventArgs e)
      {
         // Only the To box's KeyUp is wired to this handler. Exceptions is enabled only while the
         // current range validates.
         bool is_valid = Source.Validate();
         exceptions_button.Enabled = is_valid ? true : false;
      }

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
         this.exceptions_button = new Button();
         this.txtTo = new sessioninterfaces.DiscoveryControls.IPAddressControl();
         this.lblTo = new Label();
         this.txtFrom = new sessioninterfaces.DiscoveryControls.IPAddressControl();
         this.lblFrom = new Label();
         this.SuspendLayout();
         // 
         // exceptions_button
         // 
         this.exceptions_button.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
         this.exceptions_button.Location = new System.Drawing.Point(385, 4);
         this.exceptions_button.Name = "exceptions_button";
         this.exceptions_button.Size = new System.Drawing.Size(102, 25);
         this.exceptions_button.TabIndex = 10;
         this.exceptions_button.Text = Localization.Exceptions();
         this.exceptions_button.UseVisualStyleBackColor = true;
         this.exceptions_button.Click += new EventHandler(
             (s, e) =>
             {
                ExcIpRangeForm form = new ExcIpRangeForm(ipRanges);
                bool containersItems = form.ShowDialog() == DialogResult.OK;
                if (containersItems)
                {
                   ipRanges = form.IPRanges;
                }
             });
         // 
         // txtTo
         // 
         this.txtTo.AllowInternalTab = false;
         this.txtTo.AutoHeight = true;
         this.txtTo.BackColor = System.Drawing.SystemColors.Window;
         this.txtTo.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
         this.txtTo.Cursor = System.Windows.Forms.Cursors.IBeam;
         this.txtTo.Location = new System.Drawing.Point(231, 5);
         this.txtTo.Name = "txtTo";
         this.txtTo.ReadOnly = false;
         this.txtTo.Size = new System.Drawing.Size(126, 23);
         this.txtTo.TabIndex = 4;
         this.txtTo.Text = "";
         this.txtTo.KeyUp += new KeyEventHandler(IPAddressControl_KeyUp);
         // 
         // lblTo
         // 
         this.lblTo.AutoSize = true;
         this.lblTo.Location = new System.Drawing.Point(182, 9);
         this.lblTo.Name = "lblTo";
         this.lblTo.Size = new System.Drawing.Size(43, 15);
         this.lblTo.TabIndex = 3;
         this.lblTo.Text = Localization.To();
         //
         // txtFrom
         //
         this.txtFrom.AllowInternalTab = false;
         this.txtFrom.AutoHeight = true;
         this.txtFrom.BackColor = System.Drawing.SystemColors.Window;
         this.txtFrom.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
         this.txtFrom.Cursor = System.Windows.Forms.Cursors.IBeam;
         this.txtFrom.Location = new System.Drawing.Point(50, 5);
         this.txtFrom.Name = "txtFrom";
         this.txtFrom.ReadOnly = false;
         this.txtFrom.Size = new System.Drawing.Size(126, 23);
         this.txtFrom.TabIndex = 1;
         this.txtFrom.Text = "";
         // 
         // lblFrom
         // 
         this.lblFrom.AutoSize = true;
         this.lblFrom.Location = new System.Drawing.Point(-3, 9);
         this.lblFrom.Name = "lblFrom";
         this.lblFrom.Size = new System.Drawing.Size(47, 15);
         this.lblFrom.TabIndex = 0;
         this.lblFrom.Text = Localization.From();
         // 
         // IPRangeUserControl
         // 
         this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
         this.AutoScaleMode = AutoScaleMode.Font;
         this.Controls.Add(this.exceptions_button);
         this.Controls.Add(this.txtTo);
         this.Controls.Add(this.lblFrom);
         this.Controls.Add(this.lblTo);
         this.Controls.Add(this.txtFrom);
         this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.Name = "IPRangeUserControl";
         this.Size = new System.Drawing.Size(487, 33);
         this.ResumeLayout(false);
         this.PerformLayout();

		}
		#endregion
	}
}
