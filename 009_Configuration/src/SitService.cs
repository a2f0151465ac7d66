/*
 * Manages the lifecycle of one service built from a creation policy. Start creates the products,
 * keeps the service, status calculator and cancellation source, and starts the service, while Stop
 * stops and disposes the service. Both accessors throw InvalidOperationException unless Start has
 * completed and Stop has not run since.
 */
using System;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.Manager;
using Ellavan.Common.Sit.Service;
using Ellavan.Common.Sit.Status.Calculator;

public sealed class SitService : ISitServiceHost, ISitLifecycle
{
    private readonly ICreationPolicy<SitServiceProducts> factory;
    private bool isRunning;
    private IService service;
    private IStatusCalculator statusCalculator;
    private ICancellationTokenSource cancellationTokenSource;

    public SitService(ICreationPolicy<SitServiceProducts> factory)
    {
        this.factory = factory ?? throw new ArgumentNullException(nameof(factory));
    }

    public IStatusCalculator GetStatusCalculator()
    {
        VerifyRunState();
        return statusCalculator;
    }

    public ICancellationTokenSource GetCancellationSource()
    {
        VerifyRunState();
        return cancellationTokenSource;
    }

    public void Start()
    {
        if (isRunning)
            return;

        // Each Start that follows a Stop calls the factory again, which gives fresh products.
        var products = factory.Create();

        service = products.Service;
        statusCalculator = products.StatusCalculator;
        cancellationTokenSource = products.CancellationTokenSource;
        
        service.Start();
        
        // The flag is set only after service.Start returns, so if that call throws, the accessors
        // keep throwing and Start can be tried again.
        isRunning = true;
    }

    public void Stop(TimeSpan timeout)
    {
        if (!isRunning)
            return;

        // Clearing the flag first makes the accessors throw once shutdown has begun.
        isRunning = false;
        service.Stop();
        ((IDisposable)service).Dispose();
        service = null;
        statusCalculator = null;
    }

    private void VerifyRunState()
    {
        if (!isRunning)
            throw new InvalidOperationException("SQLA runner instance is not running.");
    }
}
