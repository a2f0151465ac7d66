/*
 * Turns one parsed event into a change record. AnalyzeEvent runs three initializers, and at most
 * one of them acts because their event id sets do not overlap. The one that acts sets
 * ChangeTypeValue and fills DetailsList. It also sets ObjectTypeValue to User, Group or Other,
 * which ObjectPath uses. Most cases also build an EventAggregationCriteria naming the later event
 * ids, and sometimes the details, that this event waits for. UAC token strings become details
 * through a static template table whose entries are cloned before use.
 */
using SCMLib.DatabaseManagement;
using SCMLib.EventAnalysis.Events;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace SCMLib.EventAnalysis.AuditTypes.LUG
{
	[DebuggerDisplay("{DebuggerDisplay()}")]
	public class AnalyzedLugEvent : AnalyzedEventBase<EventfirstLugEvent>
	{
		public AnalyzedLugEvent(EventfirstLugEvent e) : base(e)
		{
		}

		/// <summary>
		/// Stays null unless the event id calls SetBaseCriteria; 4724, 4726, 4732 to 4735, 4740 and
		/// 4767 never do, so readers of AggregationCriteria must allow for null.
		/// </summary>
		private EventAggregationCriteria _aggregationCriteria;

		/// <summary>
		/// Shared by all instances and handed out only as clones; tokens that are not keys here are
		/// dropped by GetUacValueDifference.
		/// </summary>
		private static readonly Dictionary<string, IScDetail> EnabledDisabledDict = new Dictionary<string, IScDetail>
		{
			{
				"%%2088",
				new PropertyChange
				{
					Name = "Account status",
					OldValue = "%%2088",
					NewValue = "%%2089"
				}
			},
			{
				"%%2089",
				new PropertyChange
				{
					Name = "Account status",
					OldValue = "%%2089",
					NewValue = "%%2088"
				}
			},
			{
				"%%2080",
				new PropertyChange
				{
					Name = "Account lockout status",
					OldValue = "%%2084",
					NewValue = "%%2080"
				}
			},
			{
				"%%2084",
				new PropertyChange
				{
					Name = "Account lockout status",
					OldValue = "%%2080",
					NewValue = "%%2084"
				}
			}
		};

		/// <summary>
		/// Set only for 4726; for other ids it stays the default pair with null key and value.
		/// </summary>
		public KeyValuePair<string, string> SidToName;

		/// <summary>
		/// Example: ObjectTypeValue "Group" and Target "Admins" give "\Group\Admins"; for an
		/// unhandled id the first segment is whatever ObjectTypeValue already holds.
		/// </summary>
		public override string ObjectPath => "\\" + ObjectTypeValue + "\\" + base.SomeEvent.Target;

		public int EventId => base.SomeEvent.EventId;

		public SubjectData WhoData => new SubjectData(base.SomeEvent.Domain + "\\" + base.SomeEvent.User, base.SomeEvent.Time);

		public EventAggregationCriteria AggregationCriteria => _aggregationCriteria;

		private void SetBaseCriteria(EventAggregationCriteria criteria)
		{
			_aggregationCriteria = criteria;
		}

		protected override void AnalyzeEvent()
		{
			InitChangeType_4720_4722_4723_4724_4725_4726_4738_4740_4767();
			InitChangeType_4731_4732_4733_4734_4735();
			InitChangeType_4781();
		}

		private void InitChangeType_4720_4722_4723_4724_4725_4726_4738_4740_4767()
		{
			switch (EventId)
			{
			case 4720:
				base.ChangeTypeValue = ChangeType.Added;
				DetailsList.AddRange(GetUacValueDifference(base.SomeEvent.UacDifferenceValue));
				// The change type is Added, so OldValue is cleared on every detail now in the list
				// and only NewValue remains.
				DetailsList.ForEach(delegate(IScDetail d)
				{
					(d as PropertyChange).OldValue = null;
				});
				DetailsList.Add(new PropertyChange
				{
					Name = "Name",
					NewValue = base.SomeEvent.Target
				});
				DetailsList.Add(new PropertyChange
				{
					Name = "UPN"
				});
				DetailsList.Add(new PropertyChange
				{
					Name = "Password never expires"
				});
				DetailsList.Add(new PropertyChange
				{
					Name = "Smart card required for logon"
				});
				DetailsList.Add(new PropertyChange
				{
					Name = "Account is trusted for delegation"
				});
				DetailsList.Add(new PropertyChange
				{
					Name = "Account lockout status"
				});
				SetBaseCriteria(new EventAggregationCriteria(4722, 4726));
				break;
			case 4722:
				base.ChangeTypeValue = ChangeType.Modified;
				// SetKeys fixes UacDifferenceValue to "%%2089" for 4722, so this adds exactly the
				// one Account status detail from the table.
				DetailsList.AddRange(GetUacValueDifference(base.SomeEvent.UacDifferenceValue));
				SetBaseCriteria(new EventAggregationCriteria(4738));
				// The awaited 4738 must carry this same detail, which it does when its own UAC
				// string contains "%%2089".
				AggregationCriteria.WaitDetails.Add(new PropertyChange
				{
					Name = "Account status",
					OldValue = "%%2089",
					NewValue = "%%2088"
				});
				break;
			case 4725:
				base.ChangeTypeValue = ChangeType.Modified;
				// Mirror of 4722: the fixed token "%%2088" gives the opposite detail, and the
				// awaited 4738 must contain it.
				DetailsList.AddRange(GetUacValueDifference(base.SomeEvent.UacDifferenceValue));
				SetBaseCriteria(new EventAggregationCriteria(4738));
				AggregationCriteria.WaitDetails.Add(new PropertyChange
				{
					Name = "Account status",
					OldValue = "%%2088",
					NewValue = "%%2089"
				});
				break;
			case 4723:
				base.ChangeTypeValue = ChangeType.Modified;
				DetailsList.Add(new PropertyChange
				{
					Name = "Password last set"
				});
				SetBaseCriteria(new EventAggregationCriteria(4738));
				break;
			case 4724:
				base.ChangeTypeValue = ChangeType.Modified;
				DetailsList.Add(new PropertyChange
				{
					Name = "Password last set"
				});
				break;
			case 4740:
				base.ChangeTypeValue = ChangeType.Modified;
				DetailsList.Add(new PropertyChange
				{
					Name = "Account status",
					OldValue = "%%2084",
					NewValue = "%%2080"
				});
				break;
			case 4726:
				base.ChangeTypeValue = ChangeType.Removed;
				// TargetSid is read only for this id, so this is the one place a removed SID is
				// paired with its name.
				SidToName = new KeyValuePair<string, string>(base.SomeEvent.TargetSid, base.SomeEvent.Target);
				DetailsList.Add(new PropertyChange
				{
					Name = "Name",
					OldValue = base.SomeEvent.Target
				});
				DetailsList.Add(new PropertyChange
				{
					Name = "Account status"
				});
				DetailsList.Add(new PropertyChange
				{
					Name = "UPN"
				});
				DetailsList.Add(new PropertyChange
				{
					Name = "Password never expires"
				});
				DetailsList.Add(new PropertyChange
				{
					Name = "Smart card required for logon"
				});
				DetailsList.Add(new PropertyChange
				{
					Name = "Account is trusted for delegation"
				});
				DetailsList.Add(new PropertyChange
				{
					Name = "Account lockout status"
				});
				break;
			case 4738:
				base.ChangeTypeValue = ChangeType.Modified;
				DetailsList.AddRange(GetUacValueDifference(base.SomeEvent.UacDifferenceValue));
				// The awaited 4724 produces a Password last set detail with only the name set,
				// which is what the wait detail below requires.
				SetBaseCriteria(new EventAggregationCriteria(4724));
				AggregationCriteria.WaitDetails.Add(new PropertyChange
				{
					Name = "Password last set"
				});
				AggregationCriteria.Ending = true;
				break;
			case 4767:
				base.ChangeTypeValue = ChangeType.Modified;
				DetailsList.Add(new PropertyChange
				{
					Name = "Account status",
					OldValue = "%%2080",
					NewValue = "%%2084"
				});
				break;
			default:
				return;
			}
			// Reached only by a handled id, because default returns first and leaves
			// ObjectTypeValue unchanged.
			base.ObjectTypeValue = "User";
		}

		private void InitChangeType_4731_4732_4733_4734_4735()
		{
			switch (EventId)
			{
			case 4731:
				base.ChangeTypeValue = ChangeType.Added;
				DetailsList.Add(new PropertyChange
				{
					Name = "Name",
					NewValue = base.SomeEvent.Target
				});
				DetailsList.Add(new PropertyChange
				{
					Name = "UPN"
				});
				DetailsList.Add(new PropertyMultipleChange
				{
					Name = "Members"
				});
				SetBaseCriteria(new EventAggregationCriteria(4735));
				break;
			case 4732:
				base.ChangeTypeValue = ChangeType.Modified;
				// Added and removed members differ only in whether MemberSid goes into NewValue
				// (4732) or OldValue (4733).
				DetailsList.Add(new PropertyMultipleChange
				{
					Name = "Members",
					NewValue = base.SomeEvent.MemberSid
				});
				break;
			case 4733:
				base.ChangeTypeValue = ChangeType.Modified;
				DetailsList.Add(new PropertyMultipleChange
				{
					Name = "Members",
					OldValue = base.SomeEvent.MemberSid
				});
				break;
			case 4734:
				base.ChangeTypeValue = ChangeType.Removed;
				DetailsList.Add(new PropertyChange
				{
					Name = "Name",
					OldValue = base.SomeEvent.Target
				});
				DetailsList.Add(new PropertyChange
				{
					Name = "UPN"
				});
				DetailsList.Add(new PropertyMultipleChange
				{
					Name = "Members"
				});
				break;
			case 4735:
				base.ChangeTypeValue = ChangeType.Modified;
				// Adds no details; 4735 is the event that 4731 and 4781 wait for.
				break;
			default:
				return;
			}
			base.ObjectTypeValue = "Group";
		}

		private void InitChangeType_4781()
		{
			if (EventId == 4781)
			{
				base.ChangeTypeValue = ChangeType.Renamed;
				DetailsList.Add(new PropertyChange
				{
					Name = "Name",
					OldValue = base.SomeEvent.OldUserName,
					NewValue = base.SomeEvent.Target
				});
				// Target is read from the same key as NewUserName, so this records the old and new
				// names; the rename waits for a 4738 or a 4735.
				SetBaseCriteria(new EventAggregationCriteria(4738, 4735));
				base.ObjectTypeValue = "Other";
			}
		}

		/// <summary>
		/// Splits on single spaces, keeps tokens that are table keys and clones each template.
		/// Example: "%%2089 %%2080 x" yields Account status from %%2089 to %%2088 and Account
		/// lockout status from %%2084 to %%2080. Duplicate tokens give duplicate details, and null
		/// or empty input gives an empty array. The query is lazy and runs when AddRange enumerates
		/// it.
		/// </summary>
		private static IEnumerable<IScDetail> GetUacValueDifference(string uacValue)
		{
			if (!string.IsNullOrEmpty(uacValue))
			{
				return from x in uacValue.Split(' ')
					where EnabledDisabledDict.ContainsKey(x)
					select (IScDetail)((ICloneable)EnabledDisabledDict[x]).Clone();
			}
			return new IScDetail[0];
		}

		private string DebuggerDisplay()
		{
			string text = $"EventID = {base.SomeEvent.EventId}; Target = {base.SomeEvent.Target}";
			// Shows the single detail itself, otherwise only the count, including zero.
			if (DetailsList.Count == 1)
			{
				text += $"; Details = {DetailsList.Single()}";
			}
			else
			{
				text += $"; DetailsCount = {DetailsList.Count}";
			}
			return text;
		}
	}
}
