/*
 * Seeds the per-section limits from what TimeLimits.DefaultTimeLimits writes into an empty map,
 * applied through Init.
 */
using System.Collections.Generic;
using FSCRLib.Impl;

namespace FSCRLib.ConfServer
{
	internal class TimeLimitsType: SectionLimitsType
	{
		public TimeLimitsType()
		{
			var sectionMap = new Dictionary<Section, int>();
			TimeLimits.DefaultTimeLimits.InitSections(sectionMap);
			this.Init(sectionMap);
		}
	}
}
