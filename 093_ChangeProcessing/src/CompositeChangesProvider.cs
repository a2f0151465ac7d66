/*
 * Presents several change providers as one. Its changes are each provider's changes in turn, in
 * the order the sequence yields them. Disposal reaches each provider and gathers their failures
 * into one AggregateException.
 */
using System.Collections.Generic;
using System.Linq;
using System;

using Ellavan.AuditCore;
using Ellavan.Vma.ChangeProcessing;

internal sealed class CompositeChangesProvider : IAcNodeChangesProvider
{
    #region Fields
    private readonly IEnumerable<IAcNodeChangesProvider> _providers;
    #endregion

    #region Constructor
    public CompositeChangesProvider(IEnumerable<IAcNodeChangesProvider> providers)
    {
        if(providers == null) throw new System.ArgumentNullException("providers");
        _providers = providers;
    }
    #endregion

    #region Public Methods

    /// <summary>
    /// If a provider's Dispose throws a cancellation, it propagates at once, so later providers
    /// stay undisposed and failures already collected are dropped.
    /// </summary>
    public void Dispose() {
        var exceptions = new List<Exception>();
        foreach (var provider in _providers)
        {
            try
            {
                provider.Dispose();
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                exceptions.Add(ex);
            }
        }

        if(exceptions.Count>0)throw new AggregateException(exceptions);
    }

    public IEnumerable<IACNode> GetChanges()
    {
        // Deferred: no provider is asked for changes until the result is enumerated.
        return _providers.SelectMany(f => f.GetChanges());
    }
    #endregion
}
