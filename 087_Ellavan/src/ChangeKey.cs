/*
 * Immutable holder of an object type, a modification time and two strings, all set once in the
 * constructor. The getters return the fields in order: GetName returns objectType, GetCategory
 * returns ansiNulls, and GetDescription returns encripted.
 */
using System;

internal sealed class ChangeKey
{
    private readonly String objectType;
    private readonly DateTime modifyDateTime;
    private readonly String ansiNulls;
    private readonly String encripted;

    public ChangeKey(String objectType, DateTime modifyDateTime, String ansiNulls, String encripted)
    {
        this.objectType = objectType;
        this.modifyDateTime = modifyDateTime;
        this.ansiNulls = ansiNulls;
        this.encripted = encripted;
    }

    public String GetName()
    {
        return this.objectType;
    }

    public DateTime GetModified()
    {
        return this.modifyDateTime;
    }

    public String GetCategory()
    {
        return this.ansiNulls;
    }

    public String GetDescription()
    {
        return this.encripted;
    }
}
