/*
 * Base for notification settings that hold a case-insensitive set of email addresses. With the
 * sets made here, two settings are equal when they hold the same addresses, whatever their order
 * or letter case.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Common;

namespace Ellavan.Spa.Services.Interfaces
{
	[Serializable]
	public abstract class NotificationItemSettings : IEquatable<NotificationItemSettings>
	{
		public abstract void Accept(INotificationItemVisitor visitor);

		public HashSet<string> Emails { get; set; }

		protected NotificationItemSettings()
		{
			Emails = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		}

		protected NotificationItemSettings(NotificationItemSettings source)
			: this()
		{
			if (source == null)
				throw new ArgumentNullException("source");

			// this() has already made the empty set, and AddRange fills it from the source, so the
			// copy shares no set with it.
			Emails.AddRange(source.Emails);
		}

		public override int GetHashCode()
		{
			return Emails.GetHashCodeForAllElements();
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as NotificationItemSettings);
		}

		public bool Equals(NotificationItemSettings other)
		{
			return other != null && Emails.SetEquals(other.Emails);
		}

		public bool ShouldSerializeEmails()
		{
			return Emails.Count > 0;
		}

		/// <summary>
		/// Replaces the set instead of clearing it, so a set read earlier from Emails keeps its
		/// contents.
		/// </summary>
		public void ResetEmails()
		{
			Emails = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		}
	}
}
