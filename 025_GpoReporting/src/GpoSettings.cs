/*
 * Holds a GPMGPO object, a Guid and an enabled flag as a plain mutable record; each getter returns
 * what its setter last stored, with no checks.
 */
using System;
using GPMGMTLib;

internal sealed class GpoSettings
{
    private GPMGPO gpo;
    private Guid id;
    private bool isEnabled;

    public GPMGPO GetGpo()
    {
        return this.gpo;
    }

    public void SetGpo(GPMGPO gpo)
    {
        this.gpo = gpo;
    }

    public Guid GetId()
    {
        return this.id;
    }

    public void SetId(Guid id)
    {
        this.id = id;
    }

    public bool IsEnabled()
    {
        return this.isEnabled;
    }

    public void SetEnabled(bool isEnabled)
    {
        this.isEnabled = isEnabled;
    }
}
