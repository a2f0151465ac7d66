/*
 * Seeds the per-section limits from what ThreadLimits.DefaultThreadLimits writes into an empty
 * map, applied through Init.
 */
using System.Collections.Generic;
using FSCRLib.Impl;

namespace FSCRLib.ConfServer
{
	internal class ThreadLimitsType: SectionLimitsType
	{
		public ThreadLimitsType()
		{
			var sectionMap = new Dictionary<Section, int>();
			ThreadLimits.DefaultThreadLimits.InitSections(sectionMap);
			this.Init(sectionMap);
		}
	}
}
