using Ellavan.ALE.DomainModel.Examining;
using Ellavan.ALE.Infrastructure.API.Services;

public interface IAccountLockoutExaminer
{
    LockoutExaminingResult InvestigateLockout();
}

/// <summary>
/// Typed factory; examiners it creates are released through IReleasableFactory.
/// </summary>
public interface IAccountLockoutExaminerCreator : IReleasableFactory
{
    IAccountLockoutExaminer CreateExaminer(ExaminingContext context);
}
