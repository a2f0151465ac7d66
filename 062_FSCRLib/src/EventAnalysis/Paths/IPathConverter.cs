/*
 * Rewrites an event path for a node: a local path may map to several results and depends on the
 * event time, while a UNC path maps to one string.
 */
using System;
using System.Collections.Generic;
using FSCRLib.DatabaseManagement.NG;
using FSCRLib.ServerAnalysis;
using FSCRLib.Impl;
using FSCRLib.VolumeManagement;

namespace FSCRLib.EventAnalysis.Paths
{
	public interface IPathConverter
    {
        ICollection<string> ConvertLocalPaths(string unconvertedPath, BaseNode node, DateTime time);
        string ConvertUncPaths(string unconvertedPath, BaseNode node);
    }
}
