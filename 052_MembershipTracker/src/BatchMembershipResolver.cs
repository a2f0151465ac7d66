/*
 * Resolves group memberships for a batch of users. MapUsersToGroups creates an index over the
 * users and passes it, with the directory connections and error sink, to a SyncRunner. The runner
 * calls CreateLoader to build a loader for each directory and fills the index, which is then
 * returned.
 */
using System.Collections.Generic;
using System.Linq;
using MembershipTracker.Interfaces.Data;
using MembershipTracker.Tracing;

internal sealed class BatchMembershipResolver : IUserGroupMapper
{
    private readonly IRefreshErrorSink m_ErrorSink;
    private readonly IEnumerable<IDirectoryConnection> m_Directories;
    private readonly IMembershipWriter m_Writer;
    private readonly string m_BaseFolderPath;

    public BatchMembershipResolver(IEnumerable<IDirectoryConnection> directories, string baseFolderPath, IRefreshErrorSink errorSink, IMembershipWriter writer)
    {
        this.m_Directories = directories;
        this.m_ErrorSink = errorSink;
        this.m_Writer = writer;
        this.m_BaseFolderPath = baseFolderPath;
    }

    public IMappingResult<IUser, UserMembership> MapUsersToGroups(IEnumerable<IUser> users)
    {
        TraceLogger.TraceInformation(StringResolver.GetString(1705631331), users.Count());
        var result = new UserMembershipIndex(users);
        // CreateLoader is passed as a factory delegate, so loaders are created by the runner, not
        // up front.
        var runner = new SyncRunner<IUser, UserMembership>(this.m_Directories, this.m_ErrorSink, result, this.CreateLoader);
        runner.Run();
        TraceLogger.TraceInformation(StringResolver.GetString(1705631303));
        return result;
    }

    private IConverter<IUser, UserMembership> CreateLoader(IDirectoryConnection directory)
    {
        // Every loader shares this resolver's error sink, writer and base folder path; only the
        // directory differs.
        return new MembershipLoader(directory, this.m_ErrorSink, this.m_Writer, this.m_BaseFolderPath);
    }
}
