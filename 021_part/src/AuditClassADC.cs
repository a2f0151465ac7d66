/*
 * Prepares audited Active Directory change records and picks the workflow manager for an analysis
 * run. WorkflowExecutionFactory maps an audited-system GUID to its container workflow and accepts
 * only the Exchange one. ADChangeNormalizer edits lists of ADChangeElem entries in place:
 * MarkDeletedProperties flags detail rows by property name, and SplitMultiValueDetails replaces
 * each member or lastattr detail with one row per value built by GetMultiValueSubchanges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.Common;
using PrivaLio.DataBase.AD;
using Ellavan.ADA.Common.ActiveDirectoryChangesServices;
using Ellavan.ADA.Common.ActiveDirectoryServices.LDAPOperations;
using System.DirectoryServices.Protocols;
using System.Collections;

public sealed class WorkflowExecutionFactory
{
    /// <summary>
    /// Throws ArgumentNullException for a null argument and ArgumentException for any AuditSystemId
    /// other than the Exchange GUID; the container id and the date span pass straight into the
    /// Exchange summary workflow.
    /// </summary>
    public static Ellavan.Auditing.Workflow.ContainerWorkflowExecutionManager CreateWorkflowManager(AnalyzerArguments command_line, TimeSpan analysisDateBoundries)
    {
        if (command_line == null)
            throw new ArgumentNullException("command_line");

        if (command_line.AuditSystemId == Ellavan.ADA.Exchange.ExchangeSettings.ExchangAuditedSystemGuid)
        {
            return new Ellavan.ADA.Exchange.Workflow.ExchSummaryContainerWorkflow(command_line.ContainerId, "ADCAudit", analysisDateBoundries);
        }
        else
            throw new ArgumentException("Unknown audited system identified");
    }
}

public sealed partial class ADChangeNormalizer
{
    /// <summary>
    ///     Set bDeleted as True/False depend on Lastattr             
    /// Adds bDeleted attributes to ADChangeDetails
    /// </summary>
    public static void MarkDeletedProperties(ADChanges myadchanges)
    {
        ADChangeElem temp = null;
        // The set holds only lastattr, so bDeleted becomes true for lastattr rows and false for
        // every other row, overwriting any earlier value; the name is matched as written or
        // lowercased, so LastAttr counts too.
        var deletedatr = new List<string>();

        //AlwaysDeleted
        deletedatr.Add("lastattr");
        foreach (ADChangeElem changes in myadchanges.changes)
        {
            temp = changes;

            foreach (ADChangeDetails adChangeDetailse in temp.arrDetails)
            {
                adChangeDetailse.bDeleted = deletedatr.Contains(adChangeDetailse.strPropName_Full) ||
                                            deletedatr.Contains(adChangeDetailse.strPropName_Full.ToLower());
            }
        }
        // Runs only after every row is flagged, handing the same collection to the service as an
        // IList of ADChangeElem.
        ActiveDirectoryChangesService.Applay_bDeleted((IList<ADChangeElem>)myadchanges);
    }

    public static void SplitMultiValueDetails(ArrayList arrElements)
    {
        // Both loops run from the end: new rows are appended after the current index and the
        // original is then removed at y, so appended rows are never revisited. Example: details
        // [a, member] where member has two new values: at y=1 two rows are added giving [a,
        // member, m1, m2], RemoveAt(1) leaves [a, m1, m2], then y=0 checks a.
        for (int i = arrElements.Count - 1; i >= 0; i--)
        {
            var objArrElement = (ADChangeElem)arrElements[i];

            for (int y = objArrElement.arrDetails.Count - 1; y >= 0; y--)
            {
                var adChangeDetails = (ADChangeDetails)objArrElement.arrDetails[y];
                
                // True for member or lastattr, compared ignoring case; only these rows are split.
                bool bSkipClause = string.Compare(adChangeDetails.strPropName_Full, "member", true) == 0
                                   || string.Compare(adChangeDetails.strPropName_Full, "lastattr", true) == 0;

                if (bSkipClause)
                {
                    objArrElement.arrDetails.AddRange(GetMultiValueSubchanges(adChangeDetails));
                    objArrElement.arrDetails.RemoveAt(y);
                }
            }
        }
    }

    #region Private methods

    /// <summary>
    /// Builds one copy of the detail per value: each new value becomes a row with an empty old
    /// value, each old value a row with an empty new value, all trimmed. A value without the
    /// delimiter still yields one row. Example: a new value with two delimited entries and a plain
    /// old value give three rows.
    /// </summary>
    private static System.Collections.ICollection GetMultiValueSubchanges(ADChangeDetails adcDetais)
    {
        String TempVal;
        var fullChanges = new List<ADChangeDetails>();

        if (adcDetais != null)
        {
            if (!String.IsNullOrEmpty(adcDetais.strNewVal))
            {
                if (adcDetais.strNewVal.Contains(MultiValueValueDelimiter))
                {
                    List<String> lstNewValues = MultiValue.SplitMultiValue(adcDetais.strNewVal, MultiValueValueDelimiter);

                    foreach(var newValue in lstNewValues)
                    {
                        var adChangeDetai = new ADChangeDetails(adcDetais);
                        adChangeDetai.strOldValOrigin = adChangeDetai.strOldVal_Full = adChangeDetai.strOldVal = TempVal = String.Empty;
                        adChangeDetai.strNewValOrigin = adChangeDetai.strNewVal = TempVal = newValue.Trim();
                        fullChanges.Add(adChangeDetai);
                    }
                }
                else
                {
                    var objadChangeDetails = new ADChangeDetails(adcDetais);
                    objadChangeDetails.strOldValOrigin = objadChangeDetails.strOldVal_Full = objadChangeDetails.strOldVal = TempVal = String.Empty;
                    objadChangeDetails.strNewValOrigin = objadChangeDetails.strNewVal = TempVal = adcDetais.strNewVal.Trim();
                    fullChanges.Add(objadChangeDetails);
                }
            }

            if (!String.IsNullOrEmpty(adcDetais.strOldVal))
            {
                if (adcDetais.strOldVal.Contains(MultiValueValueDelimiter))
                {
                    List<String> lstOldValues = MultiValue.SplitMultiValue(adcDetais.strOldVal, MultiValueValueDelimiter);

                    foreach (var oldValue in lstOldValues)
                    {
                        var adChangeDetai = new ADChangeDetails(adcDetais);
                        adChangeDetai.strOldValOrigin = oldValue.Trim();
                        adChangeDetai.strOldVal_Full = adChangeDetai.strOldVal = TempVal = oldValue.Trim();
                        adChangeDetai.strNewValOrigin = adChangeDetai.strNewVal = TempVal = String.Empty;
                        fullChanges.Add(adChangeDetai);
                    }
                }
                else
                {
                    var objadChangeDetails = new ADChangeDetails(adcDetais);
                    objadChangeDetails.strOldValOrigin = adcDetais.strOldVal.Trim();
                    objadChangeDetails.strOldVal_Full = objadChangeDetails.strOldVal = TempVal = adcDetais.strOldVal.Trim();
                    objadChangeDetails.strNewValOrigin = objadChangeDetails.strNewVal = TempVal = String.Empty;
                    fullChanges.Add(objadChangeDetails);
                }
            }
        }

        // When both values are empty the input itself is returned alone, so the caller's RemoveAt
        // does not drop the row without a replacement.
        if (fullChanges.Count == 0)
            fullChanges.Add(adcDetais);

        System.Collections.ICollection retColl = fullChanges;

        return retColl;
    }

    #endregion Private methods
}
