// Stands in for the Group Policy Management Console type library interop (Interop.GPMGMTLib, generated
// from gpmgmt.dll with tlbimp on Windows). Only the members 025 GpoReporting and GPReportingLib call:
// the GPM object (reporting, domain, search criteria), the domain's GPO search and lookup, the GPO's
// id, name, backup and report, the result and its status messages. The interfaces carry their real
// ids and are reached through COM IDispatch by member name, as on Windows; only the GPM class is
// created, through CoCreateInstance of its real class id, which needs Windows with GPMC installed.
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.CustomMarshalers;

namespace GPMGMTLib
{
    public enum GPMSearchProperty
    {
        gpoPermissions = 0,
        gpoEffectivePermissions = 1,
        gpoDisplayName = 2,
        gpoWMIFilter = 3,
        gpoID = 4,
        gpoComputerExtensions = 5,
        gpoUserExtensions = 6,
        somLinks = 7,
        gpoDomain = 8,
        backupMostRecent = 9
    }

    public enum GPMSearchOperation
    {
        opEquals = 0,
        opContains = 1,
        opNotContains = 2,
        opNotEquals = 3
    }

    public enum GPMReportType
    {
        repXML = 0,
        repHTML = 1
    }

    [ComImport, Guid("F5694708-88FE-4B35-BABF-E56162D5FBC8"), ClassInterface(ClassInterfaceType.None)]
    public class GPMClass
    {
    }

    [ComImport, Guid("F5FAE809-3BD6-4DA9-A65E-17665B41D763"), CoClass(typeof(GPMClass)), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface GPM
    {
    }

    [ComImport, Guid("00238F8A-3D86-41AC-8F5E-06A6638A634A"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IGPM2
    {
        IGPMDomain GetDomain(string bstrDomain, string bstrDomainController, int lDCFlags);

        GPMSearchCriteria CreateSearchCriteria();

        void InitializeReporting(string bstrAdmPath);
    }

    [ComImport, Guid("6B21CC14-5A00-4F44-A738-FEEC8A94C7E3"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IGPMDomain
    {
        string DomainController { get; }

        string Domain { get; }

        GPMGPO GetGPO(string bstrGuid);

        GPMGPOCollection SearchGPOs(GPMSearchCriteria pIGPMSearchCriteria);
    }

    [ComImport, Guid("D6F11C42-829B-48D4-83F5-3615B67DFC22"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface GPMSearchCriteria
    {
        void Add(GPMSearchProperty searchProperty, GPMSearchOperation searchOperation, object varValue);
    }

    [ComImport, Guid("58CC4352-1CA3-48E5-9864-1DA4D6E0D60F"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface GPMGPO
    {
        string DisplayName { get; }

        string ID { get; }

        GPMResult Backup(string bstrBackupDir, string bstrComment, ref object pvarGPMProgress, out object pvarGPMCancel);

        GPMResult GenerateReportToFile(GPMReportType gpmReportType, string bstrTargetFilePath);
    }

    [ComImport, Guid("F0F0D5CF-70CA-4C39-9E29-B642F8726C01"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface GPMGPOCollection : IEnumerable
    {
        int Count { get; }

        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(EnumeratorToEnumVariantMarshaler))]
        new IEnumerator GetEnumerator();
    }

    [ComImport, Guid("86DFF7E9-F76F-42AB-9570-CEBC6BE8A52D"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface GPMResult
    {
        GPMStatusMsgCollection Status { get; }

        void OverallStatus();
    }

    [ComImport, Guid("9B6E1AF0-1A92-40F3-A59D-F36AC1F728B7"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface GPMStatusMsgCollection : IEnumerable
    {
        int Count { get; }

        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(EnumeratorToEnumVariantMarshaler))]
        new IEnumerator GetEnumerator();
    }

    [ComImport, Guid("8496C22F-F3DE-4A1F-8F58-603CAAA93D7B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface GPMStatusMessage
    {
        string Message { get; }
    }
}
