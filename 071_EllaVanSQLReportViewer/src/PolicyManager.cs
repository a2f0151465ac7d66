/*
 * Reads and writes the security policies on a Reporting Services server's root folder through
 * SRS_Util. Both constructors connect and then validate the server, so a bad or unreachable URL
 * fails at construction. Callers Load the root policies into an in-memory list, edit that list
 * through Policies, then Save it back whole. The static helpers look up roles by name.
 */
namespace EllaVan.SQLReportViewer
{
    using Microsoft.SqlServer.ReportingServices2005;
    using PrivaLio.SRS;
    using System;
    using System.Collections.Generic;

    internal class PolicyManager : IDisposable
    {
        private bool disposed;
        private SRS_Util _reportService = new SRS_Util();
        private List<Policy> policies = new List<Policy>();

        public PolicyManager(string reportServerUrl)
        {
            this._reportService.Connect(reportServerUrl);
            this._reportService.ValidateServer();
        }

        public PolicyManager(string reportServerUrl, string userName, string password)
        {
            this._reportService.Connect(reportServerUrl, userName, password);
            this._reportService.ValidateServer();
        }

        public void Load()
        {
            bool isInherited;
            // The server's inherited flag is discarded, and Load replaces the list outright,
            // dropping any unsaved edits.
            this.policies = new List<Policy>(this._reportService.GetPolicies("/", out isInherited));
        }

        public void Save()
        {
            // Writes the whole current list to "/", so a policy removed from the list is also
            // removed on the server.
            this._reportService.SetPolicies("/", this.policies.ToArray());
        }

        public List<Policy> Policies
        {
            get
            {
                return this.policies;
            }
        }

        public static bool IsPolicyContainsRole(Policy policy, Role role)
        {
            return IsPolicyContainsRole(policy, role.Name);
        }

        public Role[] RoleList
        {
            get
            {
                // Queried from the server on every read, not cached.
                return this._reportService.ListRoles(SecurityScopeEnum.Item);
            }
        }

        public static Role GetRole(Role[] roles, string roleName)
        {
            // Returns null when no role has that name; null entries in the array are skipped.
            return Array.Find<Role>(roles, delegate (Role role) {
                return (role != null) && (role.Name == roleName);
            });
        }

        public static bool IsPolicyContainsRole(Policy policy, string roleName)
        {
            // A policy with no Roles array counts as not containing the role; names are matched
            // exactly and case-sensitively.
            if (policy.Roles != null)
            {
                foreach (Role role in policy.Roles)
                {
                    if (role.Name == roleName)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public void Dispose()
        {
            this._reportService.Dispose();
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !this.disposed)
            {
                this._reportService.Dispose();
                this.disposed = true;
            }
        }
    }
}
