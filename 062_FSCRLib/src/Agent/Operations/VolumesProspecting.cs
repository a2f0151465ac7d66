/*
 * Runs a volume prospecting request on a worker thread and returns a ProspectingResult serialized
 * as XML. ThreadRun calls Wrapper through HangingMethodWrapper with the argument 30. Wrapper fills
 * the thread's prospectingResult field, which ThreadRun publishes as the returned value only on
 * success. Local requests use VolumesProspector, and remote ones query the server over WMI with
 * the decrypted credentials.
 */
using System;
using System.Collections.Generic;
using System.Net;
using FSCRLib.ServerAnalysis;
using FSCRLib.ServerSessions;
using FSCRLib.Utility;
using FSCRLib.VolumeManagement;
using sessioninterfaces;
using FSCRLib.ShareAnalysis;

namespace FSCRLib.Agent.Operations
{
    internal class VolumesProspecting : SimpleLongOperation<VolumeProspectTask, ProspectingResult>
    {
        public override ReturnedValueType ReturnedValueType
        {
            get { return ReturnedValueType.XmlSerializable; }
        }

        protected override OperationThreadBase<ProspectingResult> GetImpl()
        {
            return new ProspectingThread(this);
        }

        private sealed class ProspectingThread : OperationThread<VolumesProspecting>
        {
            /// <summary>
            /// Filled by Wrapper and returned only if Wrapper finishes without throwing; on failure
            /// no returned value is set.
            /// </summary>
            private ProspectingResult prospectingResult = new ProspectingResult();

            public ProspectingThread(VolumesProspecting operation) : base(operation)
            {
            }
            
            protected override void ThreadRun()
            {
                try
                {
                    HangingMethodWrapper wrapper = new HangingMethodWrapper(() => Wrapper(operation.param), 30);
                    wrapper.Execute();
                }
                catch (Exception e)
                {
                    OperationResult.ResultStatus = ResultType.Failure;
                    OperationResult.ResultException = new AgentOperationException(e);
                    return;
                }

                OperationResult.ResultStatus = ResultType.Success;
                OperationResult.ReturnedValueInternal = prospectingResult;
            }

            private void Wrapper(VolumeProspectTask vt)
            {
                // Collects errors that the ServerErrorListener reports during the WMI query; they
                // are copied into the result after the map is stored.
                List<Error> errorList = new List<Error>();
                VolumesMap map;
                if (vt.IsLocal)
                {
                    map = VolumesProspector.Prospect();
                    prospectingResult.Map = map;
                    return;
                }

                NetworkCredential nc = new NetworkCredential(vt.UserAccount, EllaVanEncription.Decrypt(vt.UserPassword));
                ServerErrorListener sel = new ServerErrorListener(vt.ServerName, errorList);
                // If the name resolves to the local host, the WMI query gets null credentials
                // instead of nc.
                bool localHost = ServerHelper.CheckWmiLocalHost(vt.ServerName, nc);
                map = ShareHelper.GetVolumesMapWmi(vt.ServerName, localHost ? null : nc, sel);
                prospectingResult.Map = map;
                foreach (Error error in errorList)
                    prospectingResult.ErrorList.Add(error);
            }
        }
    }
}
