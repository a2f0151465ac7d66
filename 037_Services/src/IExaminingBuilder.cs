/*
 * Builds a sequence of per-computer examinations, and each one is disposable.
 */
using System.Collections.Generic;

internal interface IExaminingBuilder
{
    IEnumerable<IComputerExamination> Build();
}
