/*
 * Holds a start and end DateTime as a mutable pair; the constructor routes both values through the
 * setters, and nothing checks that the start comes before the end.
 */
using System;

internal sealed class DateRange
{
  private DateTime m_periodStart;
  private DateTime m_periodEnd;

  public DateRange(DateTime periodStart, DateTime periodEnd)
  {
    this.SetStartDate(periodStart);
    this.SetEndDate(periodEnd);
  }

  public DateTime GetStartDate()
  {
    return this.m_periodStart;
  }

  public void SetStartDate(DateTime value)
  {
    this.m_periodStart = value;
  }

  public DateTime GetEndDate()
  {
    return this.m_periodEnd;
  }

  public void SetEndDate(DateTime value)
  {
    this.m_periodEnd = value;
  }
}
