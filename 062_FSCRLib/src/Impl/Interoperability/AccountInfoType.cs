/*
 * User name and password pair marked for translation by TranslateMember.
 */
using FSCRLib.ConfServer;

namespace FSCRLib.Impl.Interoperability
{
    class AccountInfoType
    {
        [TranslateMember]
        internal string Password;
        [TranslateMember]
        internal string UserName;
    }
}
