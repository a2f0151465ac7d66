/*
 * Collects local user accounts, local groups and group memberships for one server as RecordBuilder
 * records, using WMI classes in root\cimv2. GetData is a lazy iterator with three stages. It first
 * loads the users into a dictionary keyed by SID. It then streams each group's membership records,
 * followed by the group record itself. Last, it emits the buffered user accounts. When the omit
 * list excludes a whole class, GetData yields a single failed placeholder record for that class in
 * place of its data, and errors are reported through the base class error handler, tagged with
 * this provider's display name from ToString.
 */
using System;
using System.Collections.Generic;
using EllaVan.Parsers;
using SCMLib.ServerAnalysis;
using static SCMLib.DataCollecting.WMISnapShot;

namespace SCMLib.DataCollecting
{
    class LocalUsersAndGroupsDataProvider : ServerInfoProvider
    {
        /// <summary>
        /// Taken from the snapshot options and passed to each group's member enumeration.
        /// </summary>
        private readonly IIdentityTranslator _identityTranslator;
        private readonly ServerData _serverData;

        public LocalUsersAndGroupsDataProvider(ServerData data, ErrorHandler errorHandler,
                                               Omits.OmitCollectList omits, SnapshotOptions options, Ellavan.WSA.Common.ICancellationToken cancellationToken)
            : base(data.ServerName, errorHandler, omits, cancellationToken)
        {
            _identityTranslator = options.IdentityTranslator;
            _serverData = data;
        }

        public override string NameSpace => @"root\cimv2";

        public override string[] WMIClassList => new[] { Win32_UserAccount.ClassName, Win32_GroupUser.ClassName, Win32_Group.ClassName };

        public override void Init()
        {
        }

        public override string ToString()
        {
            return Properties.Resources.strLocalUsersAndGroupsProviderComponent;
        }

        public override IEnumerable<RecordBuilder> GetData()
        {
            // When the account domain SID equals the primary domain SID, the iterator ends at once
            // and yields no records, not even placeholders.
            if (_serverData.AccountDomainSid == _serverData.PrimaryDomainSid)
            {
                yield break;
            }

            // Keyed by SID, so a later account with the same SID overwrites the earlier one;
            // accounts are held here and emitted only after all groups.
            var accounts = new Dictionary<System.Security.Principal.SecurityIdentifier, Win32_UserAccount>();

            if (!IsObjMatchToOmit(Win32_UserAccount.ClassName))
            {
                // A failure part-way through only writes a trace message; users already collected
                // stay in the dictionary and processing goes on with the groups.
                try
                {
                    foreach (var userObj in Win32_UserAccount.EnumLocalUsers(_serverData, _errorHandler))
                    {
                        accounts[userObj.SID] = userObj;
                    }
                }
                catch (Exception whatever)
                {
                    Tracer.TraceInfo(string.Format(@"{0}{1}{0}Cannot collect Local User information for computer '{2}'.", Environment.NewLine, whatever.ToString(), _serverData.ServerName));
                }
            }
            else
            {
                // Placeholder record for the omitted user class, flagged failed and carrying no
                // properties.
                RecordBuilder rb = new RecordBuilder(_serverData.ServerName, @"root\cimv2", Win32_UserAccount.ClassName);
                rb.IsFailed = true;
                yield return rb;
            }
        
            if (IsObjMatchToOmit(Win32_Group.ClassName))
            {
                RecordBuilder rb = new RecordBuilder(_serverData.ServerName, @"root\cimv2", Win32_Group.ClassName);
                rb.IsFailed = true;
                yield return rb;
            }
            else
            {
                var groupErrorRecord = new RecordBuilder(_serverData.ServerName, @"root\cimv2", Win32_Group.ClassName);
                // Errors raised while listing groups are reported against groupErrorRecord through
                // the shared handler.
                foreach (var group in Win32_Group.EnumLocalGroups(_serverData, new ErrorHandlerWithPredefinedProvider((msg, code) => _errorHandler(msg, code, groupErrorRecord, ToString()))))
                {
                    var grouprb = (RecordBuilder)(Win32_Class)group;
                    // Each group is also checked against the omit list individually; an omitted
                    // group is still yielded, flagged failed, but its members are not enumerated.
                    bool groupHasToBeIgnored = IsObjMatchToOmit(grouprb);
                    grouprb.IsFailed = groupHasToBeIgnored;

                    if (!groupHasToBeIgnored)
                    {
                        if (!IsObjMatchToOmit(Win32_GroupUser.ClassName))
                        {
                            var memberErrorRecord = new RecordBuilder(_serverData.ServerName, @"root\cimv2", Win32_Group.ClassName);
                            var errorHandler = new ErrorHandlerWithPredefinedProvider(
                                (msg, code) => _errorHandler(msg, code, 
                                    memberErrorRecord, 
                                    ToString())
                                );

                            // The enumerator is driven by hand so that only MoveNext sits inside
                            // try/catch, because C# does not allow yield return inside a try block
                            // that has a catch clause.
                            var groupMemberEnumerator = group.GetMembers(errorHandler, _identityTranslator).GetEnumerator();

                            while (true)
                            {
                                try
                                {
                                    if (!groupMemberEnumerator.MoveNext())
                                        break;
                                }
                                catch (Exception whatever)
                                {
                                    var message = string.Format(@"{0}{1}{0}Cannot collect Local Group Member information for computer '{0}', group '{2}'.",
                                                                Environment.NewLine, whatever.ToString(), group.Caption);

                                    // The trace message is written only when the error handler
                                    // returns true.
                                    if (_errorHandler(string.Format(Properties.Resources.LocalGroupsProvdierError, whatever.Message, group.Caption),
                                                      GetVaildErrorCodeFromException(whatever),
                                                      new RecordBuilder(_serverData.ServerName, @"root\cimv2", Win32_UserAccount.ClassName),
                                                      ToString()))
                                    {
                                        Tracer.TraceInfo(message);
                                    }

                                    // After a failed MoveNext the loop tries MoveNext again
                                    // instead of abandoning the group.
                                    continue;
                                }
                                var groupUserModel = (RecordBuilder)(Win32_Class)new Win32_GroupUser(group, groupMemberEnumerator.Current, _serverData.ServerName);
                                // Each membership record gets its own omit check and is yielded
                                // flagged failed rather than dropped.
                                groupUserModel.IsFailed = IsObjMatchToOmit(groupUserModel);

                                yield return groupUserModel;
                            }

                            groupMemberEnumerator = null;

                        }
                        else
                        {
                            var rb = new RecordBuilder(_serverData.ServerName, @"root\cimv2", Win32_GroupUser.ClassName);
                            rb.IsFailed = true;
                            yield return rb;
                        }
                    }

                    // The group record always comes after its membership records, or after the
                    // placeholder when memberships are omitted.
                    yield return grouprb;
                }
            }


            foreach (var accountData in accounts.Values)
            {
                // Accounts whose LocalAccount flag is false are skipped.
                if (!accountData.LocalAccount)
                    continue;

                var rec = (RecordBuilder)(Win32_Class)accountData;
                rec.IsFailed = IsObjMatchToOmit(rec);
                yield return rec;
            }

        }
    }
}
