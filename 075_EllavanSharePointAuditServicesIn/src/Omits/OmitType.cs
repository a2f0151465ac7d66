using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces.Omits
{
    /// <summary>
    /// All is Change | Read = 3; test with bitwise AND, though the enum has no Flags attribute.
    /// </summary>
    [DataContract]
    public enum OmitAction
    {
        [EnumMember]
        None = 0, // do not omit on Change or Read
        [EnumMember]
        Change = 1, // omit if Change
        [EnumMember]
        Read = 2, // omit if Read
        [EnumMember]
        All = Change|Read, // omit on Change and Read
    }

    /// <summary>
    /// Not a data contract, so it is not sent over the service.
    /// </summary>
    public enum OmitType
    {
        None = 0, // no omit objects
        Exclude, // exclude omit objects
        Include, // include only omit objects,
        SPAAuditing, // the UI omits of SharePoint auditing
    }
}
