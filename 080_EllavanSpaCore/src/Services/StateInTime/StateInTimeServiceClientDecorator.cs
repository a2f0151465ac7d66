/*
 * Wraps an IStateInTimeService so that each call is forwarded unchanged to the wrapped instance.
 * DiagnosticHelper times each call and passes the trace text to the class logger at Debug level.
 * Calls that return data use the function variant of the helper and the configuration update uses
 * the action variant. Each label names the operation and, where there is one, the id of its
 * argument, so traces of calls on different objects can be told apart.
 */
using System;
using System.Collections.Generic;
using Common.Logging;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Configuration;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects;
using Ellavan.Spa.Common.Helpers;

namespace Ellavan.Spa.Core.Services.StateInTime
{
    public class StateInTimeServiceClientDecorator : IStateInTimeService
    {
        #region Fields

        /// <summary>
        /// The constructor does not check it for null, so a null target only fails once a call is
        /// made.
        /// </summary>
        private readonly IStateInTimeService m_target;
        private ILog m_log = LogManager.GetCurrentClassLogger();

        #endregion

        #region Constructor

        public StateInTimeServiceClientDecorator(IStateInTimeService target)
        {
            m_target = target;
        }

        #endregion

        #region IStateInTimeService Members

        public STFarm GetFarm()
        {
            return DiagnosticHelper.ExecuteFunctionWithExecutionTimeTrace(() => m_target.GetFarm(), "StateInTime.GetFarm()", s => m_log.Debug(s));
        }

        public ICollection<STWebApplication> GetWebApplications()
        {
            return DiagnosticHelper.ExecuteFunctionWithExecutionTimeTrace(() => m_target.GetWebApplications(), "StateInTime.GetWebApplications()", s => m_log.Debug(s));
        }

        public ICollection<STSiteCollection> GetSiteCollections(Guid webApp)
        {
            // The interpolated label is built before the timed call whether or not Debug logging
            // is enabled.
            return DiagnosticHelper.ExecuteFunctionWithExecutionTimeTrace(() => m_target.GetSiteCollections(webApp), $"StateInTime.GetSiteCollections(webApp = {webApp})", s => m_log.Debug(s));
        }

        public ICollection<STWebSite> GetWebSites(SiteKey site)
        {
            // Only the key's Id goes into the label, read before the target is called.
            return DiagnosticHelper.ExecuteFunctionWithExecutionTimeTrace(() => m_target.GetWebSites(site), $"StateInTime.GetWebSites(site = {site.Id})", s => m_log.Debug(s));
        }

        public ICollection<SiteContentObject> GetSiteContent(WebSiteKey web)
        {
            return DiagnosticHelper.ExecuteFunctionWithExecutionTimeTrace(() => m_target.GetSiteContent(web), $"StateInTime.GetSiteContent(web = {web.Id})", s => m_log.Debug(s));
        }

        public void UpdateConfiguration(SitConfiguration configuration)
        {
            // Returns nothing, so only the timing trace is produced.
            DiagnosticHelper.ExecuteActionWithExecutionTimeTrace(() => m_target.UpdateConfiguration(configuration), "StateInTime.UpdateConfiguration()", s => m_log.Debug(s));
        }

        #endregion
    }
}
