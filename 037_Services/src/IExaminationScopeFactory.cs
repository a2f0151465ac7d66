/*
 * Creates disposable scopes for one computer or one examiner. Disposing a scope ends it.
 */
using System;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.Services.API.Examining;

internal interface IExaminationScopeFactory
{
    IDisposable CreateComputerScope(Computer computer);

    IDisposable CreateExaminerScope(IExaminer examiner);
}
