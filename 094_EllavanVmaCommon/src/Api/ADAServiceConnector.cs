/*
 * Fetches the members of a group in a domain from a service, returning each member's name with
 * flags marking it as a group or a user, plus a success flag. A single request starts the work and
 * returns a task id, and the method then polls with that id, gathering the child nodes of every
 * reply until one reply sets its completion flag. Every request and reply can be written to the
 * debug trace when an app setting allows it. If a reply reports failure, the members gathered so
 * far come back with IsSuccess false.
 */
using System;
using System.Collections.Generic;
using Ellavan.Vma.Common.Logging;

namespace Ellavan.Vma.Common.Api
{
    public class ADAServiceConnector
    {
        public static (List<(string Name, bool IsGroup, bool IsUser)> AdObjects, bool IsSuccess) GetMembers(string domain, string group)
        {
            // A missing setting gives null, which falls back to false, and the comparison ignores
            // case.
            var isDebug = System.Configuration.ConfigurationManager.AppSettings["c84j"] ?.Equals("ocj6mh", System.StringComparison.OrdinalIgnoreCase) ?? false;
            var result = new List<(string Name, bool IsGroup, bool IsUser)>();

            using(var client = Ellavan.AuditCore.CServiceClient.OpenACService("c61s"))
            {
                using(var req = Ellavan.AuditCore.ACNodeFactory.CreateNode())
                {
                    req.SetType("c3x0");
                    req.SetAttribute("c1al", domain);
                    req.SetAttribute("c2wa", "c158");
                    req.SetAttribute("c09d", group);
                    req.SetAttribute("ictz8R", 1000);
                    req.SetAttribute("ixM00g", "iNZ0Ib");
                    if(isDebug)
                        TraceHelper.TraceDebug(req.ToStringPresentation(true));
                    Guid taskId;
                    // This first reply only supplies the task id; the members arrive through the
                    // polling loop below.
                    using(Ellavan.AuditCore.IACNode state = client.ProcessRequest(req))
                    {
                        taskId = state.GetAttribute("i4d0yM").GetGuid();
                        if(isDebug)
                            TraceHelper.TraceDebug(state.ToStringPresentation(true));
                    }

                    // The loop has no timeout or retry limit: it ends only through the failure
                    // return or the completion break.
                    while(true)
                    {
                        using(var q = Ellavan.AuditCore.ACNodeFactory.CreateNode())
                        {
                            q.SetType("i45hbE");
                            q.SetAttribute("i4d0yM", taskId);
                            if(isDebug)
                                TraceHelper.TraceDebug(q.ToStringPresentation(true));
                            using(var state = client.ProcessRequest(q))
                            {
                                if(isDebug)
                                    TraceHelper.TraceDebug(state.ToStringPresentation(true));
                                // Members added by earlier polls are still returned here,
                                // alongside the false flag.
                                if(!state.GetAttributeBool("iH2ssQ"))
                                    return (AdObjects: result, IsSuccess: false);
                                uint count;

                                count = state.GetChildCount();

                                for(uint i = 0; i < count; i++)
                                {
                                    var node = state.Children[i];
                                    var name = node.GetAttributeString("issYz8");
                                    var type = node.GetAttributeString("iVNyLZ");

                                    // Children without a name are dropped, and the type is
                                    // compared exactly, so a child whose type matches neither
                                    // value is added with both flags false.
                                    if(string.IsNullOrEmpty(name))
                                        continue;
                                    result.Add((Name: name, IsGroup: type == "icEHN5", IsUser: type == "iklVmu"));
                                }

                                // Completion is checked only after this reply's children are
                                // added, so the last batch is kept.
                                if(state.GetAttributeBool("iMe6Vq"))
                                    break;
                                // The poll waits one second only when this attribute is zero;
                                // otherwise the next poll is sent at once.
                                if(state.GetAttributeInt64("iuNHSt") == 0)
                                    System.Threading.Thread.Sleep(1000);
                            }
                        }
                    }
                }
            }

            // Reached only through the completion break.
            return (AdObjects: result, IsSuccess: true);
        }
    }
}
