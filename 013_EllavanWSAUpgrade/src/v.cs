/*
 * Upgrades Windows Server audit settings during installation when the installed version is older
 * than a fixed threshold. WindowsServerUpgrade.Upgrade decides whether to run.
 * InstallerUpgradeSteps then stores the install path in a static field and runs two independent
 * steps. The first rewrites matching lines of a customization file. The second converts enabled
 * registry audit flags of each WSA profile into custom registry key lines appended to another file
 * under the install path, and ConfigurationHelper supplies the profile nodes and flag attribute
 * names.
 */
using Microsoft.Deployment.WindowsInstaller;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Ellavan.AuditCore;
using Ellavan.WSA.Upgrade;

using SCMLib.TaskInfo.Version3;
using SCMLib.EventAnalysis.Rules;
using SCMLib.Omits;

namespace Ellavan.WSA.Upgrade
{
    public class WindowsServerUpgrade
    {
        public static void Upgrade(Session session, string fromVersion, string installPath)
        {
            session.Log("Updating Windows Server audit from version [{0}]", fromVersion);
            if (new Version(fromVersion) >= new Version("8.0.9050.0"))
            {
                session.Log("Windows Server audit is up to date");
                return;
            }
            InstallerUpgradeSteps.RunUpgradeSteps(session, installPath);
        }
    }

    public class ConfigurationHelper
    {
        /// <summary>
        /// Gives the enum member name used as the attribute name on a registry audit node; an
        /// exception from the lookup yields an empty string.
        /// </summary>
        public static string GetFlagName(ReportFlags flag)
        {
            try
            {
                return Enum.GetName(typeof(ReportFlags), flag);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns null when the root node is missing, otherwise a possibly empty map from each
        /// "WSA Options" node to the managed-object node that owns it; callers must tell null apart
        /// from empty.
        /// </summary>
        public static IDictionary<IACNode, IACNode> GetWsaNodesFromManagedObjects(IConfigServer configServer)
        {
            var mo = configServer.RetrieveByPath(StringLookup.af(-336614325));
            if (mo == null)
            {
                return null;
            }

            var auditNodes = new Dictionary<IACNode, IACNode>();
            foreach (var moNodeItem in mo.ChildrenDict)
            {
                IACNode monode = moNodeItem.Value;

                IACNode optionsNode = monode.CheckChildByName("Options");
                if (optionsNode != null)
                {
                    IACNode wsaOptions = optionsNode.CheckChildByName("WSA Options");
                    if (wsaOptions != null)
                    {
                        auditNodes.Add(wsaOptions, monode);
                    }
                }
            }

            return auditNodes;
        }
    }

}

internal sealed class InstallerUpgradeSteps
{
    /// <summary>
    /// Read by GetFilePath, so RunUpgradeSteps must set it before either step builds a file path.
    /// </summary>
    private static string installPath;
    private static string GetInstallPath()
    {
        return installPath;
    }
    private static void SetInstallPath(string path)
    {
        installPath = path;
    }
    public static void RunUpgradeSteps(Session session, string installPath)
    {
        // Each step has its own try/catch, so a failed customization file update is logged and the
        // registry conversion still runs.
        Exception error = null;
        SetInstallPath(installPath);
        try
        {
            UpdateCustomizationFiles();
        }
        catch (Exception ex)
        {
            error = ex;
            session.Log("[UpgradeCustomizationFilesFromVersion2] FAILED TO UPDATE CUSTOMIZATION FILES", error);
        }

        try
        {
            ConvertRegistryAuditFlags(session);
        }
        catch (Exception ex)
        {
            session.Log("[Upgrade_SetRecursiveModeForRegistryAudit] FAILED TO SET RECURSIVE MODE FOR REGISTRY AUDIT", ex);
        }

    }

    private static void ConvertRegistryAuditFlags(Session session)
    {
        var configServer = Ellavan.AuditCore.ConfigServerFactory.GetInstance();

        IDictionary<IACNode, IACNode> auditNodes = ConfigurationHelper.GetWsaNodesFromManagedObjects(configServer);

        if (auditNodes == null)
        {
            session.Log("WSA is not found");
            return;
        }

        var atype = Configuration.RegistryAudit;
        // Removed before iterating, so this flag's attribute is neither converted nor deleted on
        // any profile.
        atype.Flags.Remove(ReportFlags.SubinheritRegistryPermissions);

        var recursiveRegistryPaths = AuditSet.GetRecursiveRegistryPaths();

        var custRegKeysEntries = new List<string>();

        foreach (var auditNode in auditNodes.Keys)
        {
            session.Log("[Upgrade_SetRecursiveModeForRegistryAudit] WSA Profile [{0}]", auditNode.Name);
            var configurationNode = auditNode.CheckChildByName(StringLookup.af(-336614131));
            if (configurationNode == null)
            {
                continue;
            }
            var registryAuditNode = configurationNode.CheckChildByName(StringLookup.af(-336614122));
            if (registryAuditNode == null)
            {
                continue;
            }

            foreach (var flag in atype.Flags)
            {
                var flagName = ConfigurationHelper.GetFlagName(flag);

                var flagAttr = registryAuditNode.CheckAttribute(flagName);

                // Only flags present and set to true are converted; false or absent attributes
                // stay untouched.
                if (flagAttr == null || !flagAttr.GetBool())
                    continue;

                // The key name comes from the paired managed-object node and prefixes every path
                // line built below.
                var auditedKeyName = CustomRegistryKeyEntry.EscapeColumnString(auditNodes[auditNode].GetAttributeString(StringLookup.af(-336614110)), 1);

                try
                {
                    // If the flag has no entry, the indexer throws before any line is added, so
                    // the catch logs it and the attribute is kept. Example: two enabled flags, one
                    // mapped to three paths and one unmapped, yield three lines and one deleted
                    // attribute.
                    foreach (var registryPath in recursiveRegistryPaths[flag])
                    {
                        var escapedKeyName = auditedKeyName + StringLookup.af(-336614089) + CustomRegistryKeyEntry.EscapeColumnString(registryPath, 3);

                        custRegKeysEntries.Add(escapedKeyName);
                    }
                    registryAuditNode.DeleteAttribute(flagAttr.Name);
                }
                catch (Exception e)
                {
                    session.Log(string.Format("[Upgrade_SetRecursiveModeForRegistryAudit][Flag [{0}] not found] [{1}]", flag, e.ToString()));
                }
            }

            // Stored once per profile after all its flags; profiles skipped by continue are not
            // stored.
            configServer.Store(registryAuditNode, EnumStoreMode.esmOverride);
        }

        // Disposal waits until every profile is done, because the paired nodes are read inside the
        // loop above.
        foreach (var auditNode in auditNodes.Keys)
        {
            auditNodes[auditNode].Dispose();
            auditNode.Dispose();
        }

        SetRecursiveModeForRegistryAudit(custRegKeysEntries);
    }

    private static void SetRecursiveModeForRegistryAudit(List<string> recursiveRegAudits)
    {
        var regFilePath = GetFilePath(StringLookup.af(-336613918));
        // Append mode keeps existing contents; the blank line separates the new entries and is
        // skipped when there are none.
        using (var registryFile = new StreamWriter(regFilePath, true, new UTF8Encoding(true)))
        {
            if (recursiveRegAudits.Count != 0)
                registryFile.WriteLine();

            foreach (var recursiveRegAudit in recursiveRegAudits)
            {
                registryFile.WriteLine(recursiveRegAudit);
            }
        }
    }

    private static void UpdateCustomizationFiles()
    {
        var Replace_string = new Dictionary<string, string>();
        Replace_string.Add(StringLookup.af(-336614011), StringLookup.af(-336613957));
        Replace_string.Add(StringLookup.af(-336613782), StringLookup.af(-336613882));
        Replace_string.Add(StringLookup.af(-336613829), StringLookup.af(-336613652));

        int i;
        var file_name = GetFilePath(StringLookup.af(-336613738));
        var lines = File.ReadAllLines(file_name, Encoding.UTF8);

        // Matching is whole-line and case-insensitive; keys run in turn over the same array, so a
        // replaced line is still compared against later keys.
        foreach (var old_string in Replace_string.Keys)
        {
            for (i = 0; i < lines.Length; i++)
            {
                if (lines[i].Equals(old_string, StringComparison.OrdinalIgnoreCase))
                    lines[i] = Replace_string[old_string];
            }
        }
        File.WriteAllLines(file_name, lines, new UTF8Encoding(true));
    }
    /// <summary>
    /// Path.Combine ignores the base path if fileName is absolute.
    /// </summary>
    private static string GetFilePath(string fileName)
    {
        string basePath = GetInstallPath();
        string relativePath = fileName;
        string fullPath = Path.Combine(basePath, relativePath);
        return fullPath;
    }
}
