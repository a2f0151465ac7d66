using FSCRLib;
using FSCRLib.VolumeManagement;
using PrivaLio;
using System;
using System.IO;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;

namespace Ellavan.FSA.Prospector
{
    /// <summary>
    /// Entry class that writes the map of local storages to an XML file
    /// </summary>
    sealed class Program
    {

        /// <summary>
        /// Main entry point
        /// </summary>
        static void Main(string[] args)
        {
            TraceHelper.InitTracing();
            Tracer.TraceInfo(TraceLevel.SPECIAL, "Program.Main");

            //Hook this AppDomain for exception unhandled by us
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(Program.OnUnhandledException);
            Tracer.TraceInfo(TraceLevel.SPECIAL, "AppDomain.CurrentDomain.UnhandledException");

            try
            {
                VolumesMap volumeMap = new VolumesMap();

                // Just create prospector to call static constructor which executes on clean thread
                // that is why we should create new thread here to call prospector and wait for it
                VolumesProspector prospector = new VolumesProspector();
                Tracer.TraceInfo(TraceLevel.SPECIAL, "Call to VolumesProspector was made");
                
                // The lambda overwrites volumeMap only when Prospect returns; if the worker is
                // still running after the wait, the empty map created above is what gets
                // serialized.
                Thread thread = new Thread(() => volumeMap = VolumesProspector.Prospect());
                thread.Start();
                // Waits at most 60000 ms (one minute). The result of Join is ignored, so a
                // timed-out discovery still produces an output file.
                thread.Join(60000);

                XmlSerializer serializer = new XmlSerializer(typeof(VolumesMap));
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;

                string name = Funcs.Combine(Funcs.ProcessDirectory, "StoragesMap.xml");

                // A command-line path, when given, replaces the default StoragesMap.xml beside the
                // executable; only the first argument is used.
                if (args.Length != 0)
                    name = args[0];

                XmlWriter writer = XmlWriter.Create(name, settings);

                // The writer is not disposed or flushed here, so buffered output depends on
                // process exit.
                serializer.Serialize(writer, volumeMap);

                return;
            }

            catch (Exception e)
            {
                // Any failure in discovery setup, serialization or file creation ends up here and
                // is only traced.
                Tracer.TraceFormatInfo("Exiting with <{0}>", e);
            }
        }

        static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Tracer.TraceFormatInfo(TraceLevel.SPECIAL, "Unhandled exception: Sender=<{0}> Exception=<{1}>", sender.ToString(), e.ExceptionObject.ToString());
            // When true, the runtime ends the process after this handler returns; the handler only
            // records the flag.
            bool terminal = e.IsTerminating; // Need terminate?
            Tracer.TraceInfo(TraceLevel.SPECIAL, terminal.ToString());
        }
    }
}
