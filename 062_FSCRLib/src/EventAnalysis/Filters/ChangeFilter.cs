/*
 * Passes only file-system events whose change type is in the mask given to the constructor, using
 * one Core object that is built once and returned to SimpleFilter on every request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FSCRLib.DatabaseManagement.NG;
using FSCRLib.Streams.Util.Filters;
using System.Collections.ObjectModel;

namespace FSCRLib.EventAnalysis.Filters
{
	#region ChangeFilter

	public class ChangeFilter : SimpleFilter<FsEvent>
	{
		#region inner class Core

		private class Core : IFilterCore
		{
			public Core(ICollection<ChangeType> ctMask, ICollection<EventType> etMask)
			{
				this.ctMask = ctMask;
                this.etMask = etMask;
			}

			public bool Filter(FsEvent arg)
			{
				if (arg == null)
				{
					// A null event throws rather than being filtered out.
					throw new ArgumentNullException(CommonResources.NullParameter);
				}
				return ctMask.Contains(arg.ChangeType);
			}

			// field
			private ICollection<ChangeType> ctMask;
			/// <summary>
			/// The constructor always sets this to None, Failure and Success.
			/// </summary>
			private ICollection<EventType> etMask;
		}

		#endregion

		private Core core;

		#region static changeType masks

		private static List<ChangeType> modifyTypes;

		public static ReadOnlyCollection<ChangeType> ModifyTypes
		{
			// Callers get a read-only wrapper and cannot change the list through it.
			get { return ChangeFilter.modifyTypes.AsReadOnly(); }
		}

		private static List<ChangeType> readTypes;

		public static ReadOnlyCollection<ChangeType> ReadTypes
		{
			get { return ChangeFilter.readTypes.AsReadOnly(); }
		}

		#endregion

		#region Constructor

		/// <summary>
		/// The mask is kept by reference, so later changes to the caller's collection change which
		/// events pass.
		/// </summary>
		public ChangeFilter(ICollection<ChangeType> ctMask)
		{
			this.core = new Core(ctMask, new EventType[] { EventType.None, EventType.Failure, EventType.Success });
		}

        protected override SimpleFilter<FsEvent>.IFilterCore    CreateFilterCore()
        {
            // The same Core instance is returned on every call.
            return this.core;
        }

		#endregion

    }

	#endregion
}
