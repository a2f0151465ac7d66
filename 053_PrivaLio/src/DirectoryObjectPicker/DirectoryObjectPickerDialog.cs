using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;
using IDataObject = System.Runtime.InteropServices.ComTypes.IDataObject;

namespace PrivaLio.DirectoryObjectPicker
{
    /// <summary>
    /// Where the picker may look for objects.
    /// </summary>
    [Flags]
    public enum Locations
    {
        None = 0x0,
        LocalComputer = 0x1,
        JoinedDomain = 0x2,
        EnterpriseDomain = 0x4,
        GlobalCatalog = 0x8,
        ExternalDomain = 0x10,
        Workgroup = 0x20,
        UserEntered = 0x40,
        All = 0x7F
    }

    /// <summary>
    /// Which kinds of objects the picker offers.
    /// </summary>
    [Flags]
    public enum ObjectTypes
    {
        None = 0x0,
        Users = 0x1,
        Groups = 0x2,
        Computers = 0x4,
        Contacts = 0x8,
        BuiltInGroups = 0x10,
        WellKnownPrincipals = 0x20,
        All = 0x3F
    }

    /// <summary>
    /// Windows' directory object picker (the IDsObjectPicker COM object of objsel.dll) as a
    /// common dialog: the user picks users, groups or computers, and SelectedObjects holds them.
    /// </summary>
    public class DirectoryObjectPickerDialog : CommonDialog
    {
        private DirectoryObject[] selectedObjects = new DirectoryObject[0];

        public DirectoryObjectPickerDialog()
        {
            Reset();
        }

        public Locations AllowedLocations { get; set; }

        public Locations DefaultLocations { get; set; }

        public ObjectTypes AllowedObjectTypes { get; set; }

        public ObjectTypes DefaultObjectTypes { get; set; }

        public bool MultiSelect { get; set; }

        /// <summary>
        /// The computer whose view of the directory the picker shows; null for this one.
        /// </summary>
        public string TargetComputer { get; set; }

        public DirectoryObject[] SelectedObjects
        {
            get { return selectedObjects; }
        }

        /// <summary>
        /// The account the picker reads the directory as, with Password; none for the caller's own.
        /// </summary>
        public string User { get; set; }

        public System.Security.SecureString Password { get; set; }

        public override void Reset()
        {
            AllowedLocations = Locations.All;
            DefaultLocations = Locations.None;
            AllowedObjectTypes = ObjectTypes.All;
            DefaultObjectTypes = ObjectTypes.All;
            MultiSelect = false;
            TargetComputer = null;
            User = null;
            Password = null;
            selectedObjects = new DirectoryObject[0];
        }

        protected override bool RunDialog(IntPtr hwndOwner)
        {
            IDsObjectPicker picker = (IDsObjectPicker)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("17D6CCD8-3B7B-11D2-B9E0-00C04FD8CE34"), true));
            IntPtr scopes = IntPtr.Zero;
            try
            {
                List<DSOP_SCOPE_INIT_INFO> scopeList = new List<DSOP_SCOPE_INIT_INFO>();
                AddScope(scopeList, Locations.LocalComputer, DSOP_SCOPE_TYPE_TARGET_COMPUTER);
                AddScope(scopeList, Locations.JoinedDomain, DSOP_SCOPE_TYPE_UPLEVEL_JOINED_DOMAIN | DSOP_SCOPE_TYPE_DOWNLEVEL_JOINED_DOMAIN);
                AddScope(scopeList, Locations.EnterpriseDomain, DSOP_SCOPE_TYPE_ENTERPRISE_DOMAIN);
                AddScope(scopeList, Locations.GlobalCatalog, DSOP_SCOPE_TYPE_GLOBAL_CATALOG);
                AddScope(scopeList, Locations.ExternalDomain, DSOP_SCOPE_TYPE_EXTERNAL_UPLEVEL_DOMAIN | DSOP_SCOPE_TYPE_EXTERNAL_DOWNLEVEL_DOMAIN);
                AddScope(scopeList, Locations.Workgroup, DSOP_SCOPE_TYPE_WORKGROUP);
                AddScope(scopeList, Locations.UserEntered, DSOP_SCOPE_TYPE_USER_ENTERED_UPLEVEL_SCOPE | DSOP_SCOPE_TYPE_USER_ENTERED_DOWNLEVEL_SCOPE);

                int size = Marshal.SizeOf(typeof(DSOP_SCOPE_INIT_INFO));
                scopes = Marshal.AllocHGlobal(size * scopeList.Count);
                for (int i = 0; i < scopeList.Count; i++)
                    Marshal.StructureToPtr(scopeList[i], (IntPtr)((long)scopes + i * size), false);

                DSOP_INIT_INFO init = new DSOP_INIT_INFO();
                init.cbSize = (uint)Marshal.SizeOf(typeof(DSOP_INIT_INFO));
                init.pwzTargetComputer = TargetComputer;
                init.cDsScopeInfos = (uint)scopeList.Count;
                init.aDsScopeInfos = scopes;
                init.flOptions = MultiSelect ? DSOP_FLAG_MULTISELECT : 0;
                int hr = picker.Initialize(ref init);
                if (hr != 0)
                    Marshal.ThrowExceptionForHR(hr);
                if (!string.IsNullOrEmpty(User))
                {
                    IntPtr password = Password == null ? IntPtr.Zero : Marshal.SecureStringToGlobalAllocUnicode(Password);
                    try
                    {
                        hr = ((IDsObjectPickerCredentials)picker).SetCredentials(User, password);
                    }
                    finally
                    {
                        if (password != IntPtr.Zero)
                            Marshal.ZeroFreeGlobalAllocUnicode(password);
                    }
                    if (hr != 0)
                        Marshal.ThrowExceptionForHR(hr);
                }

                IDataObject data;
                hr = picker.InvokeDialog(hwndOwner, out data);
                if (hr != 0 || data == null)
                    return false;
                selectedObjects = ReadSelection(data);
                return true;
            }
            finally
            {
                if (scopes != IntPtr.Zero)
                    Marshal.FreeHGlobal(scopes);
                Marshal.ReleaseComObject(picker);
            }
        }

        private void AddScope(List<DSOP_SCOPE_INIT_INFO> scopeList, Locations location, uint scopeType)
        {
            if ((AllowedLocations & location) == 0)
                return;
            DSOP_SCOPE_INIT_INFO scope = new DSOP_SCOPE_INIT_INFO();
            scope.cbSize = (uint)Marshal.SizeOf(typeof(DSOP_SCOPE_INIT_INFO));
            scope.flType = scopeType;
            scope.flScope = DSOP_SCOPE_FLAG_WANT_PROVIDER_LDAP | DefaultFilterFlags();
            if ((DefaultLocations & location) != 0)
                scope.flScope |= DSOP_SCOPE_FLAG_STARTING_SCOPE;
            scope.FilterFlags.Uplevel.flBothModes = UplevelFilter();
            scope.FilterFlags.flDownlevel = DownlevelFilter();
            scopeList.Add(scope);
        }

        private uint DefaultFilterFlags()
        {
            uint flags = 0;
            if ((DefaultObjectTypes & ObjectTypes.Users) != 0) flags |= DSOP_SCOPE_FLAG_DEFAULT_FILTER_USERS;
            if ((DefaultObjectTypes & (ObjectTypes.Groups | ObjectTypes.BuiltInGroups)) != 0) flags |= DSOP_SCOPE_FLAG_DEFAULT_FILTER_GROUPS;
            if ((DefaultObjectTypes & ObjectTypes.Computers) != 0) flags |= DSOP_SCOPE_FLAG_DEFAULT_FILTER_COMPUTERS;
            if ((DefaultObjectTypes & ObjectTypes.Contacts) != 0) flags |= DSOP_SCOPE_FLAG_DEFAULT_FILTER_CONTACTS;
            return flags;
        }

        private uint UplevelFilter()
        {
            uint flags = 0;
            if ((AllowedObjectTypes & ObjectTypes.Users) != 0) flags |= DSOP_FILTER_USERS;
            if ((AllowedObjectTypes & ObjectTypes.Groups) != 0) flags |= DSOP_FILTER_ALL_GROUPS;
            if ((AllowedObjectTypes & ObjectTypes.BuiltInGroups) != 0) flags |= DSOP_FILTER_BUILTIN_GROUPS;
            if ((AllowedObjectTypes & ObjectTypes.Computers) != 0) flags |= DSOP_FILTER_COMPUTERS;
            if ((AllowedObjectTypes & ObjectTypes.Contacts) != 0) flags |= DSOP_FILTER_CONTACTS;
            if ((AllowedObjectTypes & ObjectTypes.WellKnownPrincipals) != 0) flags |= DSOP_FILTER_WELL_KNOWN_PRINCIPALS;
            return flags;
        }

        private uint DownlevelFilter()
        {
            uint flags = 0;
            if ((AllowedObjectTypes & ObjectTypes.Users) != 0) flags |= DSOP_DOWNLEVEL_FILTER_USERS;
            if ((AllowedObjectTypes & (ObjectTypes.Groups | ObjectTypes.BuiltInGroups)) != 0) flags |= DSOP_DOWNLEVEL_FILTER_LOCAL_GROUPS | DSOP_DOWNLEVEL_FILTER_GLOBAL_GROUPS;
            if ((AllowedObjectTypes & ObjectTypes.Computers) != 0) flags |= DSOP_DOWNLEVEL_FILTER_COMPUTERS;
            if ((AllowedObjectTypes & ObjectTypes.WellKnownPrincipals) != 0) flags |= DSOP_DOWNLEVEL_FILTER_ALL_WELLKNOWN_SIDS;
            return flags;
        }

        private static DirectoryObject[] ReadSelection(IDataObject data)
        {
            FORMATETC format = new FORMATETC();
            format.cfFormat = (short)RegisterClipboardFormat("CFSTR_DSOP_DS_SELECTION_LIST");
            format.dwAspect = DVASPECT.DVASPECT_CONTENT;
            format.lindex = -1;
            format.tymed = TYMED.TYMED_HGLOBAL;
            STGMEDIUM medium;
            data.GetData(ref format, out medium);
            IntPtr list = GlobalLock(medium.unionmember);
            try
            {
                int count = Marshal.ReadInt32(list);
                int offset = Marshal.SizeOf(typeof(uint)) * 2;
                int size = Marshal.SizeOf(typeof(DS_SELECTION));
                DirectoryObject[] result = new DirectoryObject[count];
                for (int i = 0; i < count; i++)
                {
                    DS_SELECTION item = (DS_SELECTION)Marshal.PtrToStructure((IntPtr)((long)list + offset + i * size), typeof(DS_SELECTION));
                    result[i] = new DirectoryObject(item.pwzName, item.pwzADsPath, item.pwzClass, item.pwzUPN);
                }
                return result;
            }
            finally
            {
                GlobalUnlock(medium.unionmember);
                ReleaseStgMedium(ref medium);
            }
        }

        private const uint DSOP_SCOPE_TYPE_TARGET_COMPUTER = 0x1;
        private const uint DSOP_SCOPE_TYPE_UPLEVEL_JOINED_DOMAIN = 0x2;
        private const uint DSOP_SCOPE_TYPE_DOWNLEVEL_JOINED_DOMAIN = 0x4;
        private const uint DSOP_SCOPE_TYPE_ENTERPRISE_DOMAIN = 0x8;
        private const uint DSOP_SCOPE_TYPE_GLOBAL_CATALOG = 0x10;
        private const uint DSOP_SCOPE_TYPE_EXTERNAL_UPLEVEL_DOMAIN = 0x20;
        private const uint DSOP_SCOPE_TYPE_EXTERNAL_DOWNLEVEL_DOMAIN = 0x40;
        private const uint DSOP_SCOPE_TYPE_WORKGROUP = 0x80;
        private const uint DSOP_SCOPE_TYPE_USER_ENTERED_UPLEVEL_SCOPE = 0x100;
        private const uint DSOP_SCOPE_TYPE_USER_ENTERED_DOWNLEVEL_SCOPE = 0x200;

        private const uint DSOP_SCOPE_FLAG_STARTING_SCOPE = 0x1;
        private const uint DSOP_SCOPE_FLAG_WANT_PROVIDER_LDAP = 0x4;
        private const uint DSOP_SCOPE_FLAG_DEFAULT_FILTER_USERS = 0x40;
        private const uint DSOP_SCOPE_FLAG_DEFAULT_FILTER_GROUPS = 0x80;
        private const uint DSOP_SCOPE_FLAG_DEFAULT_FILTER_COMPUTERS = 0x100;
        private const uint DSOP_SCOPE_FLAG_DEFAULT_FILTER_CONTACTS = 0x200;

        private const uint DSOP_FILTER_USERS = 0x2;
        private const uint DSOP_FILTER_BUILTIN_GROUPS = 0x4;
        private const uint DSOP_FILTER_WELL_KNOWN_PRINCIPALS = 0x8;
        private const uint DSOP_FILTER_ALL_GROUPS = 0x3F0;
        private const uint DSOP_FILTER_CONTACTS = 0x400;
        private const uint DSOP_FILTER_COMPUTERS = 0x800;

        private const uint DSOP_DOWNLEVEL_FILTER_USERS = 0x80000001;
        private const uint DSOP_DOWNLEVEL_FILTER_LOCAL_GROUPS = 0x80000002;
        private const uint DSOP_DOWNLEVEL_FILTER_GLOBAL_GROUPS = 0x80000004;
        private const uint DSOP_DOWNLEVEL_FILTER_COMPUTERS = 0x80000008;
        private const uint DSOP_DOWNLEVEL_FILTER_ALL_WELLKNOWN_SIDS = 0x80020000;

        private const uint DSOP_FLAG_MULTISELECT = 0x1;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DSOP_INIT_INFO
        {
            public uint cbSize;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pwzTargetComputer;
            public uint cDsScopeInfos;
            public IntPtr aDsScopeInfos;
            public uint flOptions;
            public uint cAttributesToFetch;
            public IntPtr apwzAttributeNames;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct DSOP_UPLEVEL_FILTER_FLAGS
        {
            public uint flBothModes;
            public uint flMixedModeOnly;
            public uint flNativeModeOnly;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct DSOP_FILTER_FLAGS
        {
            public DSOP_UPLEVEL_FILTER_FLAGS Uplevel;
            public uint flDownlevel;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DSOP_SCOPE_INIT_INFO
        {
            public uint cbSize;
            public uint flType;
            public uint flScope;
            public DSOP_FILTER_FLAGS FilterFlags;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pwzDcName;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pwzADsPath;
            public int hr;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DS_SELECTION
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pwzName;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pwzADsPath;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pwzClass;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pwzUPN;
            public IntPtr pvarFetchedAttributes;
            public uint flScopeType;
        }

        [ComImport]
        [Guid("0C87E64E-3B7A-11D2-B9E0-00C04FD8CE34")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IDsObjectPicker
        {
            [PreserveSig]
            int Initialize(ref DSOP_INIT_INFO pInitInfo);

            [PreserveSig]
            int InvokeDialog(IntPtr hwndParent, out IDataObject lpDataObject);
        }

        [ComImport]
        [Guid("E2D3EC9B-D041-445A-8F16-4748DE8FB1CF")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IDsObjectPickerCredentials
        {
            [PreserveSig]
            int Initialize(ref DSOP_INIT_INFO pInitInfo);

            [PreserveSig]
            int InvokeDialog(IntPtr hwndParent, out IDataObject lpDataObject);

            [PreserveSig]
            int SetCredentials([MarshalAs(UnmanagedType.LPWStr)] string userName, IntPtr password);
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern uint RegisterClipboardFormat(string format);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GlobalLock(IntPtr hMem);

        [DllImport("kernel32.dll")]
        private static extern bool GlobalUnlock(IntPtr hMem);

        [DllImport("ole32.dll")]
        private static extern void ReleaseStgMedium(ref STGMEDIUM pmedium);
    }
}
