/*
 * Getter and setter pairs for a creation time, an update time and a tracking Guid.
 */
using System;

internal interface ITimestampedRecord
{
    DateTime GetCreatedAt();
    void SetCreatedAt(DateTime value);
    DateTime GetUpdatedAt();
    void SetUpdatedAt(DateTime value);
    Guid GetTrackingId();
    void SetTrackingId(Guid value);
}
