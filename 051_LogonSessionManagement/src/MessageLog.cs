/*
 * Collects a sequence of log entries plus named parameter values, then renders the entries as one
 * text and the values as database parameters. Each Add method appends only when the current last
 * entry allows it (None when the list is empty), so out-of-order calls are silently dropped. Text
 * may follow nothing, an error or a bracket; start and end may follow text or success; success may
 * follow a bracket, success or text; error may follow nothing, a bracket or another error.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;

internal sealed class MessageLog
{
  private readonly IDbParameterFactory m_parameterFactory;
  private LinkedList<MessageLog.LogEntry> m_entries = new LinkedList<MessageLog.LogEntry>();
  /// <summary>
  /// Keys compare case-insensitively, so setting "Id" after "ID" overwrites the same entry instead
  /// of adding a second parameter.
  /// </summary>
  private IDictionary<string, object> m_params = new Dictionary<string, object>((IEqualityComparer<string>) StringComparer.InvariantCultureIgnoreCase);

  public MessageLog(IDbParameterFactory parameterFactory)
  {
    this.m_parameterFactory = parameterFactory;
  }

  public void AddErrorEntry()
  {
    MessageLog.LogEntry last = this.GetLastEntry();
    if (last.Kind == MessageLog.EntryKind.None || MessageLog.IsBracket(last) || last.Kind == MessageLog.EntryKind.Error)
      this.m_entries.AddLast(new MessageLog.LogEntry(MessageLog.EntryKind.Error, (string) null));
  }

  /// <summary>
  /// Returning a fresh None entry for an empty list lets every Add method apply its rule without a
  /// separate empty check.
  /// </summary>
  private MessageLog.LogEntry GetLastEntry()
  {
    if (this.m_entries.Count == 0)
      return new MessageLog.LogEntry(MessageLog.EntryKind.None, (string) null);
    return this.m_entries.Last.Value;
  }

  public void AddSuccessEntry()
  {
    MessageLog.LogEntry last = this.GetLastEntry();
    if (MessageLog.IsBracket(last) || last.Kind == MessageLog.EntryKind.Success || last.Kind == MessageLog.EntryKind.Text)
      this.m_entries.AddLast(new MessageLog.LogEntry(MessageLog.EntryKind.Success, (string) null));
  }

  public void AddStartEntry()
  {
    MessageLog.LogEntry last = this.GetLastEntry();
    if (last.Kind == MessageLog.EntryKind.Text || last.Kind == MessageLog.EntryKind.Success)
      this.m_entries.AddLast(new MessageLog.LogEntry(MessageLog.EntryKind.Start, (string) null));
  }

  public void AddEndEntry()
  {
    MessageLog.LogEntry last = this.GetLastEntry();
    if (last.Kind == MessageLog.EntryKind.Text || last.Kind == MessageLog.EntryKind.Success)
      this.m_entries.AddLast(new MessageLog.LogEntry(MessageLog.EntryKind.End, (string) null));
  }

  public void AddFormattedEntry(string format, string name, object value)
  {
    MessageLog.LogEntry last = this.GetLastEntry();
    // The condition matches AddTextEntry, so the parameter is stored only when the text line is
    // actually appended.
    if (last.Kind == MessageLog.EntryKind.None || last.Kind == MessageLog.EntryKind.Error || MessageLog.IsBracket(last))
    {
      // Only the name is passed to the format, so {0} receives the parameter name; the value
      // travels separately as a database parameter.
      this.AddTextEntry(string.Format(format, (object) name));
      this.SetParameter(name, value);
    }
  }

  public void AddTextEntry(string text)
  {
    MessageLog.LogEntry last = this.GetLastEntry();
    if (last.Kind == MessageLog.EntryKind.None || last.Kind == MessageLog.EntryKind.Error || MessageLog.IsBracket(last))
      this.m_entries.AddLast(new MessageLog.LogEntry(MessageLog.EntryKind.Text, text));
  }

  private void SetParameter(string name, object value)
  {
    this.m_params[name] = value;
  }

  public string BuildLogText()
  {
    StringBuilder builder = new StringBuilder();
    LinkedListNode<MessageLog.LogEntry> next;
    for (LinkedListNode<MessageLog.LogEntry> node = this.m_entries.First; node != null; node = next)
    {
      next = node.Next;
      // A Start or End entry in final position is left out; e.g. entries Text, Success, Start
      // render only two formatted lines.
      if (next != null || !MessageLog.IsBracket(node.Value))
        builder.AppendFormat(StringTable.lo(342294010), (object) MessageLog.GetEntryText(node.Value));
    }
    return builder.ToString();
  }

  private static bool IsBracket(MessageLog.LogEntry entry)
  {
    return entry.Kind == MessageLog.EntryKind.Start || entry.Kind == MessageLog.EntryKind.End;
  }

  private static string GetEntryText(MessageLog.LogEntry entry)
  {
    switch (entry.Kind)
    {
      case MessageLog.EntryKind.Text:
        return entry.Text;
      case MessageLog.EntryKind.End:
        return StringTable.lo(342293957);
      case MessageLog.EntryKind.Start:
        return StringTable.lo(342293966);
      case MessageLog.EntryKind.Error:
        return StringTable.lo(342293979);
      case MessageLog.EntryKind.Success:
        return StringTable.lo(342293971);
      default:
        return string.Empty;
    }
  }

  public DbParameter[] GetParameters()
  {
    // Each stored name-value pair becomes one parameter through the injected factory, in the
    // dictionary's enumeration order.
    return this.m_params.Select<KeyValuePair<string, object>, DbParameter>(new Func<KeyValuePair<string, object>, DbParameter>(this.ToParameter)).ToArray<DbParameter>();
  }

  private DbParameter ToParameter(KeyValuePair<string, object> pair)
  {
    return this.m_parameterFactory.CreateParameter(pair.Key, pair.Value);
  }

  /// <summary>
  /// None is never stored; it is only the kind of the placeholder that GetLastEntry returns for an
  /// empty list.
  /// </summary>
  private enum EntryKind
  {
    None = 0,
    Text = 1,
    End = 2,
    Start = 3,
    Error = 4,
    Success = 5,
  }

  private sealed class LogEntry
  {
    public readonly MessageLog.EntryKind Kind;
    public readonly string Text;

    public LogEntry(MessageLog.EntryKind kind, string text)
    {
      this.Kind = kind;
      this.Text = text;
    }
  }
}
