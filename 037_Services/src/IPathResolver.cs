/*
 * Resolves a path for a computer and removes the value kept under a path.
 */
using Ellavan.ALE.DomainModel.Network;

internal interface IPathResolver
{
    string ResolvePath(Computer computer, string path);

    void RemoveValue(string path);
}
