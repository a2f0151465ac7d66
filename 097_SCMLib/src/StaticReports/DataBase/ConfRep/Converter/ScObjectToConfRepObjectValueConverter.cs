/*
 * Converts a sequence of ScObject items into ConfRep object values, one output per input, and
 * stamps each with the session data fixed at construction. Convert lazily yields the result of
 * ConvertScObjectToConfRepValue, which builds three parts: a computer object (session, item, type,
 * name, path, WMI timestamp, computer name, hidden flag), a property-value list and an optional
 * security value. The security value comes from a hex-encoded security descriptor stored in the
 * "Owner" detail, with one entry per discretionary ACE. The session fields are read-only after
 * construction, so every object from one converter carries the same session values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using SCMLib.DatabaseManagement;
using SCMLib.StateInTime.StateInTimeUpload;
using ConfRepSecurityEntry = SCMLib.StateInTime.StateInTimeUpload.ConfRepSecurityEntry;
using ConfRepSecurityPrincipal = SCMLib.StateInTime.StateInTimeUpload.ConfRepSecurityPrincipal;

namespace SCMLib.StaticReports.DataBase.ConfRep.Converter
{
    public class ScObjectToConfRepObjectValueConverter : IScObjectToConfRepObjectValueConverter
    {
        private readonly bool zeroSession;
        private readonly bool hiddenObjects;
        private readonly long sessionId;
        private readonly DateTime sessionDate;

        public ScObjectToConfRepObjectValueConverter(DateTime sessionDate, bool zeroSession, bool hiddenObjects, long sessionId)
        {
            this.zeroSession = zeroSession;
            this.hiddenObjects = hiddenObjects;
            this.sessionId = sessionId;
            this.sessionDate = sessionDate;
        }

        /// <summary>
        /// Conversion is deferred: nothing runs until the result is enumerated, so exceptions such
        /// as an unsupported ACE type appear during enumeration. Enumerating twice converts
        /// everything again.
        /// </summary>
        public IEnumerable<IConfRepObjectValue2> Convert(
          IEnumerable<ScObject> scObjectCollection,
          string itemName,
          string computerName)
        {
            foreach (ScObject scObject in scObjectCollection)
                yield return ConvertScObjectToConfRepValue(scObject, itemName, computerName);
        }

        private IConfRepObjectValue2 ConvertScObjectToConfRepValue(
          ScObject scObject,
          string itemName,
          string computerName)
        {
            return new ConfRepObjectValue2(ConvertScObjectToConfRepObject(scObject, itemName, computerName), GetPropertyValues(scObject), ConvertScObjectSourcePropertyToConfRepSecurityValue(scObject), null, null);
        }

        private IConfRepComputerObject ConvertScObjectToConfRepObject(
          ScObject scObject,
          string itemName,
          string computerName)
        {
            // scObject and its Details must be non-null here, because GetName, GetPath,
            // GetWmiTimeStampProperty and GetPropertyValues dereference them without checks.
            return new ConfRepComputerObject2(ConvertSessionToConfRepSession(), ConvertObjectPathToConfRepItem(itemName), GetObjectType(scObject), GetName(scObject), Guid.Empty.ToString(), GetPath(scObject), GetWmiTimeStampProperty(scObject), computerName, hiddenObjects);
        }

        /// <summary>
        /// Builds a new session object for each converted item, but always from the same three
        /// constructor values.
        /// </summary>
        private ConfRepSession ConvertSessionToConfRepSession()
        {
            return new ConfRepSession()
            {
                SessionDate = sessionDate,
                SessionId = sessionId,
                ZeroSession = zeroSession
            };
        }

        /// <summary>
        /// The item name is used unchanged as the item path.
        /// </summary>
        private ConfRepItem ConvertObjectPathToConfRepItem(string rootPath)
        {
            string itemPath = rootPath;
            return new ConfRepItem(itemPath);
        }

        private static IConfRepSecurityValue2 ConvertScObjectSourcePropertyToConfRepSecurityValue(
          ScObject scObject)
        {
            // Takes the first detail whose InternalName equals "Owner" with a case-sensitive
            // comparison, unlike the case-insensitive timestamp lookup. A null scObject, null
            // Details or no match gives a null security value.
            ScObjectProperty scObjectProperty = ((IEnumerable<ScObjectProperty>)scObject?.Details)?.FirstOrDefault((Func<ScObjectProperty, bool>)(item => "Owner".Equals(item.InternalName)));
            if (scObjectProperty == null)
                return (IConfRepSecurityValue2)null;
            DirectorySecurity aclSDL = new DirectorySecurity();
            // The property text is parsed as hexadecimal into bytes and loaded as a binary
            // security descriptor. Malformed hex or descriptor bytes throw here.
            aclSDL.SetSecurityDescriptorBinaryForm(System.Runtime.Remoting.Metadata.W3cXsd2001.SoapHexBinary.Parse(scObjectProperty.Value).Value);
            return (IConfRepSecurityValue2)new ConfRepSecurityValue2(ConvertToBaseAclInfo(aclSDL), false, ConvertToConfRepSecurityEntryCollection(aclSDL));
        }

        private static IBaseAclInfo ConvertToBaseAclInfo(FileSystemSecurity sd)
        {
            // Stores the whole binary descriptor, tagged as an NTFS ACL with the Access section.
            return (IBaseAclInfo)new BaseAclInfo(ConfRepACLType.NTFSAcl, (string)null, sd.GetSecurityDescriptorBinaryForm(), AccessControlSections.Access);
        }

        private static IEnumerable<IConfRepSecurityEntry> ConvertToConfRepSecurityEntryCollection(
          FileSystemSecurity sd)
        {
            // Parses the same bytes again as a container, non-directory-service descriptor so that
            // the DACL can be walked ACE by ACE. The foreach casts each ACE to QualifiedAce, so an
            // ACE of any other kind throws InvalidCastException.
            CommonSecurityDescriptor securityDescriptor = new CommonSecurityDescriptor(true, false, sd.GetSecurityDescriptorBinaryForm(), 0);
            foreach (QualifiedAce qualifiedAce in (GenericAcl)securityDescriptor.DiscretionaryAcl)
            {
                yield return (IConfRepSecurityEntry)new ConfRepSecurityEntry()
                {
                    // Inherited and Calculated are always false, whatever the ACE flags say. The
                    // raw AccessMask becomes PropertyFlagValue.
                    Inherited = false,
                    Calculated = false,
                    Type = ScObjectToConfRepObjectValueConverter.ConvertAceType(qualifiedAce),
                    PropertyFlagValue = qualifiedAce.AccessMask,
                    SecurityPrincipal = new ConfRepSecurityPrincipal()
                    {
                        SID = qualifiedAce.SecurityIdentifier
                    }
                };
            }
        }

        private static ConfRepSecurityEntryType ConvertAceType(
          QualifiedAce qualifiedAce)
        {
            AceType aceType = qualifiedAce.AceType;
            // Only plain allow and deny ACEs are mapped. Any other type, such as system audit or
            // the object-specific allow type, throws ArgumentException and stops enumeration of
            // the entries.
            switch (aceType)
            {
                case AceType.AccessAllowed:
                    return ConfRepSecurityEntryType.Allow;
                case AceType.AccessDenied:
                    return ConfRepSecurityEntryType.Deny;
                default:
                    throw new ArgumentException(string.Format("Unknow the {0} value of the {1} enum.", (object)qualifiedAce.AceType, (object)"AceType"));
            }
        }

        private static string GetObjectType(ScObject scObject)
        {
            return scObject.ObjectType;
        }

        private static string GetName(ScObject scObject)
        {
            // The name is the text after the last backslash. For example, "C:\Windows\notepad.exe"
            // gives "notepad.exe", and a path with no backslash is returned whole.
            int length = scObject.ObjectPath.LastIndexOf("\\");
            if (length > -1)
                return scObject.ObjectPath.Substring(length + 1);
            return scObject.ObjectPath;
        }

        private static string GetPath(ScObject scObject)
        {
            return scObject.ObjectPath;
        }

        private static string GetWmiTimeStampProperty(ScObject scObject)
        {
            // Matches the name case-insensitively and returns null when no such detail exists.
            return ((IEnumerable<ScObjectProperty>)scObject.Details).FirstOrDefault<ScObjectProperty>((Func<ScObjectProperty, bool>)(prp => "WMIImageLastModified".Equals(prp.InternalName, StringComparison.InvariantCultureIgnoreCase)))?.Value;
        }

        private static ICollection<IConfRepObjectPropertyValue> GetPropertyValues(ScObject scObject)
        {
            // Groups details by InternalName and passes isString true only for a name that occurs
            // once. For example, two details both named "Members" are each emitted with isString
            // false. Output keeps group order by first appearance and the original order inside
            // each group.
            return ((IEnumerable<ScObjectProperty>)scObject.Details).GroupBy<ScObjectProperty, string>((Func<ScObjectProperty, string>)(p => p.InternalName)).SelectMany<IGrouping<string, ScObjectProperty>, IConfRepObjectPropertyValue>((Func<IGrouping<string, ScObjectProperty>, IEnumerable<IConfRepObjectPropertyValue>>)(p => p.Select<ScObjectProperty, IConfRepObjectPropertyValue>((Func<ScObjectProperty, IConfRepObjectPropertyValue>)(n => ScObjectToConfRepObjectValueConverter.ConvertScObjectPropertyToConfRepObjectPropertyValue(n, p.Count<ScObjectProperty>() == 1))))).ToList<IConfRepObjectPropertyValue>();
        }

        private static IConfRepObjectPropertyValue ConvertScObjectPropertyToConfRepObjectPropertyValue(
          ScObjectProperty scProperty,
          bool isString)
        {
            return (IConfRepObjectPropertyValue)new ConfRepObjectPropertyValue(ScObjectToConfRepObjectValueConverter.ConvertScObjectPropertyToConfRepObjectProperty(scProperty, isString), ScObjectToConfRepObjectValueConverter.ConvertScObjectPropertyToConfRepObjectPropertyValueProperty(scProperty));
        }

        private static IConfRepObjectProperty ConvertScObjectPropertyToConfRepObjectProperty(
          ScObjectProperty operand,
          bool isString)
        {
            // Falls back to the display Name when InternalName is null. The display Name is always
            // passed as the second argument.
            string name = operand.InternalName ?? operand.Name;
            return (IConfRepObjectProperty)new ConfRepObjectProperty(name, operand.Name, isString);
        }

        private static string ConvertScObjectPropertyToConfRepObjectPropertyValueProperty(
          ScObjectProperty operand)
        {
            return operand.Value;
        }
    }
}
