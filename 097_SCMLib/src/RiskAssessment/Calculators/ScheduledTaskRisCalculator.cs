/*
 * Scores one scheduled-task risk counter over a series of snapshots. Start clears the counter and
 * the set of disabled accounts. Each snapshot calls CountTotalValue and resets two flags, which
 * Inspect raises when it sees a scheduledTaskAccount or a scheduledTask object. Inspect records
 * account objects whose enabled property is false, calls CountValueOnce for tasks whose account is
 * "N/A", and otherwise tallies task accounts by name. FinishSnapshot calls CountMaxValueOnce only
 * when both object kinds appeared in that snapshot, and Finish links the disabled accounts to the
 * tallied task accounts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SCMLib.StateInTime.Library.EllavanLogging;
using SCMLib.StaticReports.DataBase;
using SCMLib.StaticReports.DataBase.ConfRep.Inspector;

namespace SCMLib.RiskAssessment.Calculators
{
  internal class ScheduledTaskRisCalculator : IRiskCalculator, IConfRepObjectValueInspector
  {
      /// <summary>
      /// Both flags are reset in StartSnapshot and read in FinishSnapshot, so they only describe
      /// the current snapshot.
      /// </summary>
      private bool _hasScheduledTaskAccounts;
    private bool _hasScheduledTasks;
    private RiskCounter _scheduledTaskRiskCounter = new RiskCounter("Scheduled task");
    private HashSet<string> _disabledScheduledTaskAccounts = new HashSet<string>();
    private Dictionary<string, int> _scheduledTaskAccountsCounter = new Dictionary<string, int>();

    public void Start()
    {
      this._scheduledTaskRiskCounter.Clear();
      this._disabledScheduledTaskAccounts.Clear();
    }

    public void StartSnapshot(string itemName, string sessionId)
    {
      this._scheduledTaskRiskCounter.CountTotalValue();
      this._hasScheduledTaskAccounts = this._hasScheduledTasks = false;
    }

    public void FinishSnapshot(string itemName, string sessionId)
    {
      if (this._hasScheduledTaskAccounts && this._hasScheduledTasks)
        this._scheduledTaskRiskCounter.CountMaxValueOnce();
    }

    public bool Inspect(IConfRepObjectValue2 objectValue)
    {
      IConfRepComputerObject confRepObject = objectValue.ConfRepObject;
      string objectType = confRepObject.ObjectType;
      if (objectType == "scheduledTaskAccount")
      {
        this._hasScheduledTaskAccounts = true;
        // Convert.ToBoolean accepts "true" or "false" in any case, and throws FormatException on
        // other text; a null value converts to false and so counts as disabled.
        if (objectValue.PropertyValues.Any<IConfRepObjectPropertyValue>((Func<IConfRepObjectPropertyValue, bool>) (x => x.ObjectProperty.ObjectOriginalPropertyName == "enabled" && !Convert.ToBoolean(x.Value))))
        {
          // SingleOrDefault gives null when there is no account property and throws
          // InvalidOperationException when there are two or more.
          string str = objectValue.PropertyValues.Where<IConfRepObjectPropertyValue>((Func<IConfRepObjectPropertyValue, bool>) (x => x.ObjectProperty.ObjectOriginalPropertyName == "account")).Select<IConfRepObjectPropertyValue, string>((Func<IConfRepObjectPropertyValue, string>) (x => x.Value)).SingleOrDefault<string>();
          if (str != null)
            this._disabledScheduledTaskAccounts.Add(str);
        }
      }
      else if (objectType == "scheduledTask")
      {
        this._hasScheduledTasks = true;
        string scheduledTaskAccount = objectValue.PropertyValues.Where<IConfRepObjectPropertyValue>((Func<IConfRepObjectPropertyValue, bool>) (x => x.ObjectProperty.ObjectOriginalPropertyName == "account")).Select<IConfRepObjectPropertyValue, string>((Func<IConfRepObjectPropertyValue, string>) (cs => cs.Value)).SingleOrDefault<string>();
        if (scheduledTaskAccount != null)
        {
          if (scheduledTaskAccount == "N/A")
            this._scheduledTaskRiskCounter.CountValueOnce();
          else if (Regex.Match(scheduledTaskAccount, "^Domain (.*)$").Groups.Count > 1)
          {
            // Each account string is counted exactly as written; for example, two tasks running as
            // the same account leave 2 under that key.
            if (!this._scheduledTaskAccountsCounter.ContainsKey(scheduledTaskAccount))
              this._scheduledTaskAccountsCounter.Add(scheduledTaskAccount, 0);
            this._scheduledTaskAccountsCounter[scheduledTaskAccount] = this._scheduledTaskAccountsCounter[scheduledTaskAccount] + 1;
          }
        }
      }
      // The return value is the counter's IsValueCounted state, whichever object type was
      // inspected.
      return this._scheduledTaskRiskCounter.IsValueCounted;
    }

    public void Finish()
    {
      // This only adds a value when nothing was counted during the snapshots.
      if (this._scheduledTaskRiskCounter.Value != 0)
        return;
      foreach (string str in this._disabledScheduledTaskAccounts)
      {
        if (this._scheduledTaskAccountsCounter.ContainsKey(str))
        {
          // The break keeps the addition to a single 1: disabled accounts {A, B} that both run
          // tasks still give Value 1.
          this._scheduledTaskRiskCounter.Value = this._scheduledTaskRiskCounter.Value + 1;
          break;
        }
      }
    }

    public IEnumerable<RiskCounter> GetResult()
    {
      List<RiskCounter> riskCounterList = new List<RiskCounter>();
      riskCounterList.Add(this._scheduledTaskRiskCounter);
      return (IEnumerable<RiskCounter>) riskCounterList;
    }
  }
}
