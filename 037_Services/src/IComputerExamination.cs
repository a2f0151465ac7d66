/*
 * Disposable examination of one target computer. It exposes that computer's server events and a
 * count method, and it gathers lockout reasons while reporting progress through a callback.
 */
using System;
using System.Collections.Generic;
using Ellavan.ALE.DomainModel.Examining.Events;
using Ellavan.ALE.DomainModel.Examining.Reasons;
using Ellavan.ALE.DomainModel.Network;

internal interface IComputerExamination : IDisposable
{
    Computer TargetComputer { get; }

    IReadOnlyList<AccountEvent> ServerEvents { get; }

    int CountServerEvents();

    IReadOnlyCollection<LockoutReasonBase> GetLockoutReasons(Action progressCallback);
}
