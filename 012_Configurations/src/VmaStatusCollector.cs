/*
 * Accumulates CollectResult flags per named list and hands them to a StatusUpdater once, together
 * with an overall status. ResultCollector starts each list at Success and ORs in flags through
 * AddFlags. Finish sends the final map, then marks the collector complete so it cannot finish
 * again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.Vma.Common;

internal interface IResultCollector
{
	void AddFlags(string prtgListName, CollectResult status);
	void Finish(CollectResult overallStatus);
}

internal sealed class ResultCollector : IResultCollector
{
	private readonly StatusUpdater updater;
	private readonly IDictionary<string, CollectResult> prtgToResult;
	private bool collectingComplete;

	public ResultCollector(StatusUpdater updater, IEnumerable<string> prtgLists)
	{
		if (prtgLists == null) throw new ArgumentNullException(nameof(prtgLists));
		if (updater == null) throw new ArgumentNullException(nameof(updater));

		this.updater = updater;
		// Duplicate list names make ToDictionary throw, and every list starts at Success, so an
		// untouched list reports Success.
		this.prtgToResult = prtgLists.ToDictionary(
			keySelector: prtgList => prtgList,
			elementSelector: prtgList => CollectResult.Success
		);
	}

	public void Finish(CollectResult overallStatus)
	{
		Trace.TraceInformation($"Got '{overallStatus}'");
		if (collectingComplete)
		{
			throw new InvalidOperationException("Cannot update collecting result: complete");
		}

		// An Unknown overall status overrides every list with Unknown; otherwise the accumulated
		// map itself is passed on.
		IDictionary<string, CollectResult> updates
			= overallStatus.HasFlag(CollectResult.Unknown)
				? prtgToResult.Keys
					.ToDictionary(
						keySelector: key => key,
						elementSelector: key => CollectResult.Unknown
					)
				: prtgToResult;
		// Any list holding Unknown makes the overall status Unknown, e.g. with lists A and B,
		// AddFlags(A, Unknown) then Finish(Success) sends Unknown overall with A=Unknown and
		// B=Success.
		overallStatus =
			prtgToResult.Values.Any(value => value.HasFlag(CollectResult.Unknown))
				? CollectResult.Unknown
				: overallStatus;
		updater.Stop(overallStatus, updates);
		collectingComplete = true;
	}

	public void AddFlags(string prtgListName, CollectResult status)
	{
		// Only lists named at construction are accepted, and any other name throws instead of
		// adding a key.
		if (!prtgToResult.ContainsKey(prtgListName))
		{
			throw new InvalidOperationException(
				$"PRTG list '{prtgListName}' does not exist. Please, create it in VMA config"
			);
		}

		// Flags combine with OR, so repeated calls can only add flags, never clear them.
		prtgToResult[prtgListName] |= status;
	}
}
