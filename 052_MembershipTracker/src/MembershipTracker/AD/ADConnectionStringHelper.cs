namespace MembershipTracker.AD {
    /// <summary>
    /// The LDAP and global catalog strings share one format and differ only in their prefix. The
    /// RootDSE string wraps the LDAP form.
    /// </summary>
    public static class ADConnectionStringHelper {
        public static string MakeLdapConnectionString(string path) {
            return string.Format(StringResolver.GetString(1705630011), StringResolver.GetString(1705629995), path);
        }
        public static string MakeGcConnectionString(string path) {
            return string.Format(StringResolver.GetString(1705630011), StringResolver.GetString(1705629972), path);
        }
        public static string MakeRootDseConnectionString(string path) {
            string format = StringResolver.GetString(1705629983);
            return string.Format(format, MakeLdapConnectionString(path));
        }
    }
}
