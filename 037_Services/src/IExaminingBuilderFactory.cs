/*
 * Releasable factory that creates an examining builder for a given examining context.
 */
using Ellavan.ALE.DomainModel.Examining;
using Ellavan.ALE.Infrastructure.API.Services;

internal interface IExaminingBuilderFactory : IReleasableFactory
{
    IExaminingBuilder CreateBuilder(ExaminingContext context);
}
