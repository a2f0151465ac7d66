/*
 * Reads three arguments (a file holding an XML list of ShadowVolumes, an argument passed to
 * ShadowCopy, and a warnings file path), deserializes the volumes, snapshots them through
 * ShadowCopy, and appends any warning text to the warnings file. Both catch blocks only trace the
 * error.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using PrivaLio;
using PrivaLio.FSCR;

internal sealed class ShadowCopyJob
{
	private static void Main(string[] args)
	{
		TraceHelper.InitTracing();
		Trace.TraceInformation("Reading input arguments");
		AppDomain.CurrentDomain.UnhandledException += ShadowCopyJob.OnUnhandledException;
		Trace.TraceInformation("Creating Shadow Copy");
		ShadowCopyJob job = new ShadowCopyJob();
		try
		{
			// With fewer than three arguments this throws, and the catch below only traces it.
			string text = args[0];
			string text2 = args[1];
			string text3 = args[2];
			Trace.TraceInformation("Recreating Volumes list from ShadowCopy file");
			Trace.TraceInformation("file name is " + text);
			job.CreateSnapshots(text, text2, text3);
			Trace.TraceInformation("All Snapshots were created " + text);
		}
		catch (Exception ex)
		{
			Trace.TraceInformation("Error occured during Shadow Copy " + ex.ToString());
		}
	}

	private void CreateSnapshots(string volumesFile, string shadowCopyArgument, string warningsFile)
	{
		try
		{
			List<ShadowVolumes> list = XmlUtility.XmlStr2Obj<List<ShadowVolumes>>(XmlUtility.ReadFromFile(volumesFile));
			ShadowCopy shadowCopy = new ShadowCopy(false, shadowCopyArgument);
			shadowCopy.CreateSnapshot(list);
			// The trim check skips a warning made only of carriage returns and line feeds.
			if (!string.IsNullOrEmpty(shadowCopy.Warning) && !string.IsNullOrEmpty(shadowCopy.Warning.Trim(new char[] { '\r', '\n' })))
			{
				// Opened in append mode with the existing file's detected encoding, so earlier
				// warnings are kept.
				StreamWriter streamWriter = new StreamWriter(warningsFile, true, AD_Utils.DetectEncoding(warningsFile));
				streamWriter.AutoFlush = true;
				streamWriter.WriteLine(shadowCopy.Warning);
				if (streamWriter.BaseStream != null)
				{
					streamWriter.Flush();
				}
				streamWriter.Close();
			}
			GC.Collect();
		}
		catch (Exception ex)
		{
			Trace.TraceInformation("Error occured during Shadow Copy: " + ex.ToString());
		}
	}

	private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
	{
		Trace.TraceInformation(string.Concat(new string[]
		{
			"UNHANDLED EXCEPTION: ",
			sender.ToString(),
			Environment.NewLine,
			e.ExceptionObject.ToString()
		}));
		// Records whether the runtime is terminating the process.
		Trace.TraceInformation(e.IsTerminating.ToString());
	}
}
