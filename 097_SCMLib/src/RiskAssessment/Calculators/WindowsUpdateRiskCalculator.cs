/*
 * Checks each snapshot for the HKEY_LOCAL_MACHINE registry object and decides whether its OS and
 * auto-update values form a risky pair. Start clears the counter, and StartSnapshot calls
 * CountTotalValue. Inspect does nothing once IsValueCounted is true. For the first matching
 * registry object it calls CountMaxValueOnce, and then either counts and logs the risk or sets
 * IsValueCounted so that later objects are skipped. FinishSnapshot logs the session id when
 * IsMaxValueCounted is still false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SCMLib.StateInTime.Library.EllavanLogging;
using SCMLib.StaticReports.DataBase;
using SCMLib.StaticReports.DataBase.ConfRep.Inspector;

namespace SCMLib.RiskAssessment.Calculators
{
  internal class WindowsUpdateRiskCalculator : IRiskCalculator, IConfRepObjectValueInspector
  {
    /// <summary>
    /// The match against the values read from "Local settings path" is exact and case-sensitive.
    /// </summary>
    private static readonly string[] _osStates = new string[2]
    {
      "Microsoft Windows 8",
      "Microsoft Windows 8.1"
    };
    /// <summary>
    /// These are compared exactly with the "Command Line" property value.
    /// </summary>
    private static readonly string[] _autoUpdatesStates = new string[3]
    {
      "Windows Update Service",
      "AutomaticUpdates",
      "wuauserv"
    };
    private RiskCounter _niwUpdateRiskCounter = new RiskCounter("Windows update service");
    private ITraceLogger _traceLogger;
    private IRiskSettings _riskSettings;

    public WindowsUpdateRiskCalculator(IRiskSettings riskSettings, ITraceLogger traceLogger)
    {
      this._riskSettings = riskSettings;
      this._traceLogger = traceLogger;
    }

    public void Start()
    {
      this._niwUpdateRiskCounter.Clear();
    }

    public void StartSnapshot(string itemName, string sessionId)
    {
      this._niwUpdateRiskCounter.CountTotalValue();
    }

    public void FinishSnapshot(string itemName, string sessionId)
    {
      if (this._niwUpdateRiskCounter.IsMaxValueCounted)
        return;
      // This is only a trace; the counter is not changed.
      this._traceLogger.TraceInformation("SCMLib.RiskAssessment.Calculators/WindowsUpdateRiskCalculator/FinishSnapshot: Item not found: '" + sessionId + "'.");
    }

    public bool Inspect(IConfRepObjectValue2 objectValue)
    {
      IConfRepComputerObject confRepObject = objectValue.ConfRepObject;
      if (!this._niwUpdateRiskCounter.IsValueCounted)
      {
        if (confRepObject.ObjectType == "registry" && confRepObject.ObjectName == "HKEY_LOCAL_MACHINE")
        {
          this._niwUpdateRiskCounter.CountMaxValueOnce();
          // FirstOrDefault with ?. yields null when the property is missing, and Contains(null) is
          // false, so the else branch runs.
          string str = objectValue.PropertyValues.FirstOrDefault<IConfRepObjectPropertyValue>((Func<IConfRepObjectPropertyValue, bool>) (x => x.ObjectProperty.ObjectOriginalPropertyName == "Local settings path"))?.Value;
          string a = objectValue.PropertyValues.FirstOrDefault<IConfRepObjectPropertyValue>((Func<IConfRepObjectPropertyValue, bool>) (x => x.ObjectProperty.ObjectOriginalPropertyName == "Command Line"))?.Value;
          // For example, "Microsoft Windows 8.1" together with "wuauserv" counts a risk, while
          // "Microsoft Windows 10" with the same service does not.
          if (((IEnumerable<string>) WindowsUpdateRiskCalculator._osStates).Contains<string>(str) && ((IEnumerable<string>) WindowsUpdateRiskCalculator._autoUpdatesStates).Contains<string>(a))
          {
            this._niwUpdateRiskCounter.CountValueOnce();
            this._traceLogger.TraceInformation(this._niwUpdateRiskCounter.Name + ". Current OS state = " + str + ", current auto updates state = " + a + ". Potential risk is counted, see details in Raw data file.");
          }
          else
            this._niwUpdateRiskCounter.IsValueCounted = true;
        }
      }
      return this._niwUpdateRiskCounter.IsValueCounted;
    }

    public void Finish()
    {
    }

    public IEnumerable<RiskCounter> GetResult()
    {
      List<RiskCounter> riskCounterList = new List<RiskCounter>();
      riskCounterList.Add(this._niwUpdateRiskCounter);
      return (IEnumerable<RiskCounter>) riskCounterList;
    }
  }
}
