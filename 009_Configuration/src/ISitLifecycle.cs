/*
 * Defines a service lifecycle with a start and a timed stop.
 */
using System;

interface ISitLifecycle
{
    void Start();

    void Stop(TimeSpan timeout);
}
