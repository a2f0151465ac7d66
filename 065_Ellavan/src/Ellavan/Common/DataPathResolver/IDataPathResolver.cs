namespace Ellavan.Common.DataPathResolver
{
    /// <summary>
    /// Extends the functionality of
    /// <see cref="Ellavan.Common.AuditCore.ConfigurationServer.Extensions.AuditCoreServiceModelExtensions.BaseOutputDataPath"/>
    /// to support paths containing variables that are used in Agnet's registry to affect Colecttor's behavior.
    /// </summary>
    public interface IDataPathResolver
    {
        /// <summary>
        /// Returns a configured (in agent's registry) base output data path,
        /// in which data source directorues with data and logs are placed.
        /// This method handle variables in path, such as 
        /// <example>
        /// \\NAS\OutboundPathShare\%DATASOURCENAME%\%OBJECTNAME%\%YYYY%\%YYYY%-%MM%-%DD%
        /// </example>
        /// To compare:
        /// <example>
        /// \\NAS\OutboundPathShare\DOMAIN_ACC_CHANGES
        ///     \AD_Container_mgmt2012_dc2
        ///         \2016
        ///             \Long_Term
        ///             \2016-09-10
        ///                  1473494400
        ///                  1473498000
        ///                  1473501600
        ///          \Logs
        ///             \2016-09-10
        /// </example>
        /// </summary>
        string GetBaseDataPath();

        /// <summary>
        /// Resolves PowerShell paths, such as drive:\folder paths.
        /// </summary>
        /// <param name="pathToResolve">Directory path supposed to be resolved and resovle result.</param>
        string ResolveDataPath(string pathToResolve);
    }
}
