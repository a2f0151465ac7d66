using System.Globalization;

namespace Ellavan.Vma.Common
{
    /// <summary>
    /// The part's string table (node and attribute names of the e-mail component, messages), whose
    /// resource was not shipped. Each entry holds its own name; GetString gives the name asked for.
    /// </summary>
    internal static class Strings
    {
        internal const string Common_EmailClient_Address = "Common_EmailClient_Address";

        internal const string Common_EmailClient_AttachmentFileName = "Common_EmailClient_AttachmentFileName";

        internal const string Common_EmailClient_CompressAttachment = "Common_EmailClient_CompressAttachment";

        internal const string Common_EmailClient_IsEnable = "Common_EmailClient_IsEnable";

        internal const string Common_EmailClient_IsFirstCollection = "Common_EmailClient_IsFirstCollection";

        internal const string Common_EmailClient_Recipients = "Common_EmailClient_Recipients";

        internal const string Common_EmailClient_SendChangesInAttachment = "Common_EmailClient_SendChangesInAttachment";

        internal const string Utils_EmailClient_ChangeType = "Utils_EmailClient_ChangeType";

        internal const string Utils_EmailClient_Changes = "Utils_EmailClient_Changes";

        internal const string Utils_EmailClient_ChangesCount = "Utils_EmailClient_ChangesCount";

        internal const string Utils_EmailClient_CollectorCode = "Utils_EmailClient_CollectorCode";

        internal const string Utils_EmailClient_CollectorData = "Utils_EmailClient_CollectorData";

        internal const string Utils_EmailClient_CollectorGUID = "Utils_EmailClient_CollectorGUID";

        internal const string Utils_EmailClient_CollectorName = "Utils_EmailClient_CollectorName";

        internal const string Utils_EmailClient_ComputerName = "Utils_EmailClient_ComputerName";

        internal const string Utils_EmailClient_DaysLeft = "Utils_EmailClient_DaysLeft";

        internal const string Utils_EmailClient_DisplayWorkstation = "Utils_EmailClient_DisplayWorkstation";

        internal const string Utils_EmailClient_EmailNotificationClientComponentName = "Utils_EmailClient_EmailNotificationClientComponentName";

        internal const string Utils_EmailClient_EmailSubject = "Utils_EmailClient_EmailSubject";

        internal const string Utils_EmailClient_IsOutOfCompliance = "Utils_EmailClient_IsOutOfCompliance";

        internal const string Utils_EmailClient_LicenseInfo = "Utils_EmailClient_LicenseInfo";

        internal const string Utils_EmailClient_LicenseType = "Utils_EmailClient_LicenseType";

        internal const string Utils_EmailClient_ManagedObjectGUID = "Utils_EmailClient_ManagedObjectGUID";

        internal const string Utils_EmailClient_MetaData = "Utils_EmailClient_MetaData";

        internal const string Utils_EmailClient_ObjectDisposeExceptionMessage = "Utils_EmailClient_ObjectDisposeExceptionMessage";

        internal const string Utils_EmailClient_State = "Utils_EmailClient_State";

        internal const string Utils_EmailClient_Summaries = "Utils_EmailClient_Summaries";

        internal const string Utils_EmailClient_SummaryData = "Utils_EmailClient_SummaryData";

        internal const string Utils_EmailClient_SummaryList = "Utils_EmailClient_SummaryList";

        internal const string Utils_EmailClient_SummaryNode = "Utils_EmailClient_SummaryNode";

        internal const string Utils_EmailClient_WorkpackDirectory = "Utils_EmailClient_WorkpackDirectory";

        internal const string Utils_EmailClient_XSLTPackMode = "Utils_EmailClient_XSLTPackMode";

        internal const string Utils_EmailSender_EmailSenderArgsProviderArgumentNullExceptionMessage = "Utils_EmailSender_EmailSenderArgsProviderArgumentNullExceptionMessage";

        internal static string GetString(string name)
        {
            return name;
        }
    }
}
