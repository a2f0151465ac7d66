using System;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.Infrastructure.API.Extensions;
using Ellavan.ALE.Services.API.Examining;
using log4net;
using log4net.Util;

internal sealed class LogScopeProvider : IExaminationScopeFactory
{
	public IDisposable CreateComputerScope(Computer computer)
	{
		const string name = "HOST";

		return PushLogScope(name, computer.GetLogName());
	}


	public IDisposable CreateExaminerScope(IExaminer examiner)
	{
		const string name = "ALERT";

		// Spaces are removed from the title before it is pushed as the log value.
		return PushLogScope(name, examiner.Title.WithoutSpaces());
	}


	public IDisposable PushLogScope(string name, string value)
	{
		ThreadContextStacks stacks = ThreadContext.Stacks;
		ThreadContextStack stack = stacks[name];

		// Only one value per named log4net stack is allowed per thread; a second push before the
		// first scope is disposed throws instead of nesting.
		if (stack.Count > 0)
		{
			//Next exception can be thrown if scope is not closed. Don't worry, all scopes will be closed
			throw new ArgumentException("Scope already exists");
		}

		// The returned disposable pops the value; callers must dispose it so the next scope on
		// this thread can be opened.
		return stack.Push(value);
	}
}
