/*
 * Turns one share event into a change record for a share: a change type and a list of property
 * details. The constructor stores the identity translator and SDDL parser and analyzes the event
 * at once. ConvertToChange then builds an FsEvent from the event's user, time and object name plus
 * those details. ShallowCopy lets callers change a copy's event without touching the original.
 */
using System;
using FSCRLib.DatabaseManagement.NG;
using EllaVan.Parsers;
using FSCRLib.EventAnalysis.Filters;
using FSCRLib.Properties;
using System.Globalization;
using System.Collections.ObjectModel;
namespace FSCRLib.EventAnalysis.FileShares
{
	[Serializable]
	internal class AnalyzedEvent
	{
		protected FileShareModifyEvent extEvent;
		private IIdentityTranslator iit;
		private SddlParser sp;
		private ChangeType changeTypeValue;
		private string objectType = TechnicalResources.Share;
		private Collection<FsDetail> detailsList = new Collection<FsDetail>();
		internal AnalyzedEvent(FileShareModifyEvent shareEvent, IIdentityTranslator translator, SddlParser parser)
		{
            this.iit = translator;
            this.sp = parser;
            this.SetEvent(shareEvent);
		}
		internal FileShareModifyEvent ExtEvent
		{
			get
			{
				return this.extEvent;
			}
			set
			{
				this.extEvent = value;
			}
		}
		private void SetEvent(FileShareModifyEvent shareEvent)
		{
			this.extEvent = shareEvent;
			this.AnalyzeEvent();
		}
        /// <summary>
        /// The event id selects the kind of change: 5142 gives Add, 5144 gives Remove, 5143 gives
        /// Modify. Any other id leaves the default change type and adds no details. Only the Modify
        /// branch adds entries to the details list.
        /// </summary>
        protected void AnalyzeEvent()
		{
			if (this.extEvent.EventId == 5142)
			{
				this.changeTypeValue = ChangeType.Add;
				new FsDetail
				{
					PropName = TechnicalResources.Property_Location, 
					NewVal = this.extEvent.LocalPath
				};
			}
			else
			{
				if (this.extEvent.EventId == 5144)
				{
					this.changeTypeValue = ChangeType.Remove;
					new FsDetail
					{
						PropName = TechnicalResources.Property_Location, 
						OldVal = this.extEvent.LocalPath
					};
				}
				else
				{
					if (this.extEvent.EventId == 5143)
					{
						this.changeTypeValue = ChangeType.Modify;
						// Needs BaseEvent to be the Windows Server 2008 event the constructor
						// stored; a deserialized event has it null.
						W2k8FileShareModifyEvent w2k8FileShareModifyEvent = (W2k8FileShareModifyEvent)this.extEvent.BaseEvent;
						if (w2k8FileShareModifyEvent.OldRemark != w2k8FileShareModifyEvent.NewRemark)
						{
							FsDetail item = new FsDetail
							{
								PropName = TechnicalResources.Property_Description, 
								OldVal = w2k8FileShareModifyEvent.OldRemark, 
								NewVal = w2k8FileShareModifyEvent.NewRemark
							};
							this.detailsList.Add(item);
						}
						// Invariant culture keeps the numbers free of locale formatting; for
						// example, a limit going from 10 to 20 yields the strings "10" and "20".
						if (w2k8FileShareModifyEvent.OldMaxUsers != w2k8FileShareModifyEvent.NewMaxUsers)
						{
							FsDetail item2 = new FsDetail
							{
								PropName = TechnicalResources.MAXUSERS, 
								OldVal = w2k8FileShareModifyEvent.OldMaxUsers.ToString(CultureInfo.InvariantCulture), 
								NewVal = w2k8FileShareModifyEvent.NewMaxUsers.ToString(CultureInfo.InvariantCulture)
							};
							this.detailsList.Add(item2);
						}
						if (w2k8FileShareModifyEvent.OldSDString != w2k8FileShareModifyEvent.NewSDString)
						{
							try
							{
								string sDDLString;
								string modifiedSDDLString;
								// If either descriptor fails SID replacement, the thrown
								// ArgumentException lands in the catch below. Errors from the
								// permission parse land there too.
								if (!this.sp.TryReplaceSidStrings (w2k8FileShareModifyEvent.OldSDString, out sDDLString)|| !this.sp.TryReplaceSidStrings(w2k8FileShareModifyEvent.NewSDString, out modifiedSDDLString))
								{
									throw new ArgumentException ();
								}
                                FsDetail sharePermissionsModified = PropertyProcessor.ParseSharePermissionsModified(sDDLString, modifiedSDDLString, this.iit);
								sharePermissionsModified.PropName = TechnicalResources.Property_Permissions;
                                this.detailsList.Add(sharePermissionsModified);
							}
							catch (Exception ex)
							{

                                Tracer.TraceFormatInfo(TechnicalResources.EA_StringConversionFailure, new object[]
								{
									w2k8FileShareModifyEvent.OldSDString, 
									w2k8FileShareModifyEvent.NewSDString, 
									ex
								});
								// Even when the descriptors cannot be read, the change is still
								// recorded as a permissions detail with no old or new value.
								FsDetail item3 = new FsDetail
								{
									PropName = TechnicalResources.Property_Permissions, 
									OldVal = null, 
									NewVal = null
								};
                                this.detailsList.Add(item3);
							}
						}
						if (w2k8FileShareModifyEvent.OldShareFlags != w2k8FileShareModifyEvent.NewShareFlags)
						{
							// This detail carries only the two flag values with no property name;
							// the processor expands it into the details it returns, all of which
							// are added.
							FsDetail flags = new FsDetail
							{
								OldVal = w2k8FileShareModifyEvent.OldShareFlags.ToString(CultureInfo.InvariantCulture), 
								NewVal = w2k8FileShareModifyEvent.NewShareFlags.ToString(CultureInfo.InvariantCulture)
							};
							foreach (FsDetail item4 in PropertyProcessor.ParseShareFlagsModified (flags))
							{
                                this.detailsList.Add(item4);
							}
						}
					}
				}
			}
		}
		public ChangeType ChangeTypeValue
		{
			get
			{
				return this.changeTypeValue;
			}
			set
			{
				this.changeTypeValue = value;
			}
		}
		public string ObjectType
		{
			get
			{
				return this.objectType;
			}
			set
			{
				this.objectType = value;
			}
		}
		public Collection<FsDetail> DetailsList
		{
			get
			{
                // The setter accepts null, so the getter recreates an empty collection rather than
                // return null.
                if (this.detailsList == null)
                {
                    this.detailsList = new Collection<FsDetail>();
				}
				return this.detailsList;
			}
			set
			{
				this.detailsList = value;
			}
		}
		/// <summary>
		/// Adds a detail that has only a property name, with no old or new value.
		/// </summary>
		protected void AddDetails(string propName)
		{
			this.DetailsList.Add (AnalyzedEvent.MakeDetails (propName));
		}
		protected static FsDetail MakeDetails(string propName)
		{
			FsDetail detail = new FsDetail();
			detail.PropName = propName;
			return detail;
		}
		/// <summary>
		/// The single who-entry joins Domain and User with the resource separator and takes the
		/// event's time. Details are copied into the FsEvent's own collection, though each FsDetail
		/// object is shared.
		/// </summary>
		public FsEvent ConvertToChange()
		{
			FsEvent fsEvent = new FsEvent();
			WhoData item = new WhoData(this.ExtEvent.Domain + TechnicalResources.UserDomainBackslash + this.ExtEvent.User, this.ExtEvent.Time, null);
            fsEvent.WhoData.Add(item);
            fsEvent.ObjectPath = this.ExtEvent.ObjectName;
            fsEvent.ChangeType = this.changeTypeValue;
            fsEvent.ObjectType = this.objectType;
			foreach (FsDetail item2 in this.DetailsList)
			{
				fsEvent.Details.Add (item2);
			}
			return fsEvent;
		}
		/// <summary>
		/// ExtEvent is copied so filters can rewrite it per copy, but the details collection stays
		/// shared between original and copy.
		/// </summary>
		public AnalyzedEvent ShallowCopy()
		{
			AnalyzedEvent copy = (AnalyzedEvent)this.MemberwiseClone();
			copy.ExtEvent = this.ExtEvent.ShallowCopy ();
			return copy;
		}
	}
}
