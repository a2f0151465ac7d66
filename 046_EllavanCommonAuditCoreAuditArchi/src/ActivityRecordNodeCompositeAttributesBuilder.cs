/*
 * Fans each Build call out to a list of child builders, so several attribute builders can act as
 * one. Items exposes that live list, so children can be added after construction, including to the
 * instance made by the parameterless constructor. Each overload passes the same node and source to
 * every child, in list order. An exception from one child stops the remaining children for that
 * call.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCore;
using Ellavan.Common.AuditCore.AuditArchive.Interfaces;

namespace Ellavan.Common.AuditCore.AuditArchive
{
	public class ActivityRecordNodeCompositeAttributesBuilder : IActivityRecordNodeAttributesBuilder
	{
		/// <summary>
		/// Returns the internal list itself, not a copy, so adding or removing here changes which
		/// children later Build calls reach.
		/// </summary>
		public ICollection<IActivityRecordNodeAttributesBuilder> Items => _items;

		/// <summary>
		/// A builder without items yet; they are added through Items.
		/// </summary>
		public ActivityRecordNodeCompositeAttributesBuilder()
			: this(new IActivityRecordNodeAttributesBuilder[0])
		{
		}

		public ActivityRecordNodeCompositeAttributesBuilder(
			IEnumerable<IActivityRecordNodeAttributesBuilder> items)
		{
			if(items == null)
				throw new ArgumentNullException("items");

			// Copies the given sequence, so later changes to the caller's collection do not reach
			// this builder; only Items can change the children afterwards.
			_items = new List<IActivityRecordNodeAttributesBuilder>(items);
		}

		public void Build(IACNode node, IReadOnlyActivityRecord source)
		{
			foreach(var item in Items)
				item.Build(node, source);
		}

		public void Build(IACNode node, IReadOnlyPropertyValue source)
		{
			foreach(var item in Items)
				item.Build(node, source);
		}

		public void Build(IACNode node, IReadOnlyPropertyChange source)
		{
			foreach(var item in Items)
				item.Build(node, source);
		}

		public void Build(IACNode node, IReadOnlyPropertyMultipleChange source)
		{
			foreach(var item in Items)
				item.Build(node, source);
		}

		public void Build(IACNode node, IReadOnlyDynamicPropertyChange source)
		{
			foreach(var item in Items)
				item.Build(node, source);
		}

		public void Build(IACNode node, IReadOnlyAttemptPropertyChange source)
		{
			foreach(var item in Items)
				item.Build(node, source);
		}

		public void Build(IACNode node, IReadOnlyPropertyNameChange source)
		{
			foreach(var item in Items)
				item.Build(node, source);
		}

		public void Build(IACNode node, IEnumerable<IReadOnlyNetworkInfo> source)
		{
			// Enumerates the source once into a list, so a lazy or one-shot sequence gives every
			// child the same elements. A null source throws ArgumentNullException here, before any
			// child runs.
			var list = new List<IReadOnlyNetworkInfo>(source);

			foreach(var item in Items)
				item.Build(node, list);
		}

		public void Build(IACNode node, IReadOnlyAccount source)
		{
			foreach(var item in Items)
				item.Build(node, source);
		}

		public void Build(IACNode node, IReadOnlyPropertyNameValue source)
		{
			foreach(var item in Items)
				item.Build(node, source);
		}

		public void Build(IACNode node, IReadOnlyPropertyErrorCauseMessage source)
		{
			foreach(var item in Items)
				item.Build(node, source);
		}

		readonly ICollection<IActivityRecordNodeAttributesBuilder> _items;
	}
}
