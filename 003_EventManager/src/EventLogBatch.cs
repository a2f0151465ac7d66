/*
 * Groups event log records with the rule, channel name and machine name they belong to; each value
 * has a get/set pair, and nothing is checked or copied.
 */
using LogonSessionManagement.Events;
using System.Collections.Generic;
using RepositoryLib;
using ELMLib;

internal sealed class EventLogBatch
{
    private string m_ChannelName;
    private string m_MachineName;
    private List<EventLogRecord> m_Records;
    private Rule m_Rule;

    public EventLogBatch(Rule rule, string channelName, string machineName)
    {
        m_Rule = rule;
        m_ChannelName = channelName;
        m_MachineName = machineName;
        // Starts empty, so GetRecords returns a list rather than null unless SetRecords stores
        // one.
        m_Records = new List<EventLogRecord>();
    }

    public Rule GetRule()
    {
        return m_Rule;
    }

    public void SetRule(Rule rule)
    {
        m_Rule = rule;
    }

    public List<EventLogRecord> GetRecords()
    {
        // Returns the stored list itself, so records a caller adds show up in this batch.
        return m_Records;
    }

    public void SetRecords(List<EventLogRecord> records)
    {
        m_Records = records;
    }

    public string GetChannelName()
    {
        return m_ChannelName;
    }

    public void SetChannelName(string channelName)
    {
        m_ChannelName = channelName;
    }

    public string GetMachineName()
    {
        return m_MachineName;
    }

    public void SetMachineName(string machineName)
    {
        m_MachineName = machineName;
    }
}
