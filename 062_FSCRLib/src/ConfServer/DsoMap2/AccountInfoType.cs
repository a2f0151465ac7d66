/*
 * Account credentials for a managed object or a scope item.
 */
using FSCRLib.ConfServer.ConfigMap2;





namespace FSCRLib.ConfServer.DsoMap2
{
    class AccountInfoType
    {
        [TranslateMember]
        internal string Password;

        [TranslateMember]
        internal string UserName;

        /// <summary>
        /// Starts true, so a new account counts as the default and CollectorConfig2 attaches no
        /// credentials for it.
        /// </summary>
        [TranslateMember(MissingRead = TranslateMember.OnMissingRead.Preserve)]
        internal bool DefaultAccount = true;
    }
}
