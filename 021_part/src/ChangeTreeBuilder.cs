/*
 * Pairs the two sides of membership changes shown in a WinForms tree. BuildGroups walks the tree
 * twice. The first pass turns primary-property changes under group-policy-container elements into
 * SettingsHolder entries grouped in ChangeGroup records. The second pass attaches the
 * secondary-property change nodes of added objects to the entries they name. FindCounterpartNode
 * then uses the events list to go from one side of a pair to the tree node of the other, so
 * BuildGroups must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Ellavan.ADA.Common;
using PrivaLio.DataBase.AD;
using ChangeType = PrivaLio.DataBase.ChangeType;
using Ellavan.ADA.AuditDataModel;

public sealed class ChangeTreeBuilder
{
    /// <summary>
    /// GetGroups returns this same list and SetGroups replaces it by reference, so a later
    /// BuildGroups also clears a list supplied by the caller.
    /// </summary>
    private List<ChangeGroup> events = new List<ChangeGroup>();
    /// <summary>
    /// Both names are compared against property names and also used as keys in each holder's items,
    /// so they must not change between BuildGroups and FindCounterpartNode.
    /// </summary>
    public string PrimaryPropertyName = "group";
    public string SecondaryPropertyName = "member";

    public ChangeTreeBuilder() { }

    public List<ChangeGroup> GetGroups()
    {
        return events;
    }

    public void SetGroups(List<ChangeGroup> events)
    {
        this.events = events;
    }

    /// <summary>
    /// FindCounterpartNode method looks for the tree node of the counterpart of a membership change
    /// </summary>
    ///<param name="treeNode">Tree node of the change</param>
    ///<returns>treeNode once the change is found</returns>
    public TreeNode FindCounterpartNode(TreeNode treeNode)
    {
        TreeNode groupTreeNode = null;
              
        try
        {
            TreeNode groupNodeParent = treeNode.Parent;

            // This is an exact type check, so a Tag of a type derived from ADChangeElem is not
            // accepted. A node with no parent throws here, and the catch turns that into a null
            // result.
            bool isGroupNodeTagADChangeElm = (groupNodeParent.Tag != null && groupNodeParent.Tag.GetType() == typeof(ADChangeElem));
            if (isGroupNodeTagADChangeElm)
            {
                ChangeTreeBuilder.ElementPathMatcher finder = new ChangeTreeBuilder.ElementPathMatcher();
                finder.Element = (ADChangeElem)groupNodeParent.Tag;
                if (treeNode.Tag != null && treeNode.Tag.GetType() == typeof(ADChangeDetails))
                {
                    ADChangeDetails changeObj = (ADChangeDetails)treeNode.Tag;
                    // Primary side: find the record for the parent element, then the holder named
                    // by this change's value, and return the secondary node that GetMembers
                    // attached.
                    if (String.Compare(changeObj.strPropName_Full, this.PrimaryPropertyName, true) == 0)
                    {
                        ChangeGroup member = this.events.Find(finder.MatchesPath);
                        if (member != null && member.GetItems() != null)
                        {
                            foreach (SettingsHolder group in member.GetItems())
                            {
                                // The loop does not break, so if several holders match, the last
                                // one's node is returned.
                                if (String.Compare(group.GetName(), GetChangeValue(changeObj), true) == 0)
                                {
                                    groupTreeNode = group.GetItems()[this.SecondaryPropertyName].GetNode();
                                }
                            }
                        }
                    }
                    else
                    {
                        // Secondary side: the value names the group, and the holder named by the
                        // parent element's path gives back the primary-side node.
                        if (String.Compare(changeObj.strPropName_Full, this.SecondaryPropertyName, true) == 0)
                        {
                            ChangeGroup group = this.FindGroup(GetChangeValue(changeObj));
                            if (group != null && group.GetItems() != null)
                            {
                                foreach (SettingsHolder member in group.GetItems())
                                {
                                    if (String.Compare(member.GetName(), finder.Element.strObjectPath, true) == 0)
                                    {
                                        groupTreeNode = member.GetItems()[this.PrimaryPropertyName].GetNode();
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        catch (System.Exception doh)
        {
            // The exception is traced and swallowed, and the method returns whatever node was
            // found before the failure, or null.
            System.Diagnostics.Trace.TraceError("Failure to find the group membership change: {0}", doh.ToString());
        }

        return groupTreeNode;
    } // C: method FindCounterpartNode

    /// <summary>
    /// Prefers the new value and falls back to the old one, unescaping whichever is used. A change
    /// with only an old value yields that value; one with neither yields an empty string.
    /// </summary>
    private string GetChangeValue(ADChangeDetails change)
    {
        string returnStr = string.Empty;
        if (!string.IsNullOrEmpty(change.strNewVal))
        {
            returnStr = Ellavan.ADA.Common.Utils.CharacterEscaper.UnescapeString(change.strNewVal);
        }
        else
        {
            if (!string.IsNullOrEmpty(change.strOldVal))
            {
                returnStr = Ellavan.ADA.Common.Utils.CharacterEscaper.UnescapeString(change.strOldVal);
            }
        }

        return returnStr;
    }

    private sealed class ElementPathMatcher
    {
        public ADChangeElem Element;
        internal bool MatchesPath(ChangeGroup node)
        {
            // Case-insensitive match of the element's path against a record's description, used as
            // the predicate for List.Find.
            return String.Compare(Element.strObjectPath, node.GetDescription(), true) == 0;
        }
    }

    /// <summary>
    /// Looks for a group in collection by group path
    /// </summary>
    ///<param name="strMemberPath">Member's object path</param>
    ///<returns>Group_Object</returns>
    private ChangeGroup FindGroup(string strMemberPath)
    {
        // Linear, case-insensitive scan; the first matching record wins, and null means no group
        // was collected for that path.
        foreach (ChangeGroup node in this.events)
        {
            if (string.Compare(node.GetDescription(), strMemberPath, true) == 0)
            {
                return node;
            }
        }

        return null;
    }  
    // End of method FindGroup

    /// <summary>
    /// The BuildGroups method collects group and member changes from the tree nodes
    ///</summary>
    /// <param name="treeNode">Collection of tree nodes</param>
    public void BuildGroups(TreeNodeCollection treeNode)
    {
        try
        {
            // Cleared first so that repeated builds do not duplicate records. GetMembers only
            // attaches to existing records, so it must follow RevertTreeNode. An exception leaves
            // the list partly built.
            GetGroups().Clear();

            RevertTreeNode(treeNode);

            GetMembers(treeNode);
        }
        catch (System.Exception doh)
        {
            System.Diagnostics.Trace.TraceError(StringLookup.fi(2068695319), doh.ToString());
        }
    } // End of method BuildGroups

    /// <summary>
    ///  The RevertTreeNode method looks over tree nodes to collect and preprocess Group changes
    ///</summary>
    /// <param name="treeNode">Collection of tree nodes</param>
    private void RevertTreeNode(TreeNodeCollection treeNode)
    {
        foreach (TreeNode node in treeNode)
        {
            ADChangeElem element = node.Tag as ADChangeElem;
            // Only elements of this type become groups, but every node is still searched below, so
            // such elements are found at any depth.
            if (element != null && element.strObjectType.EqualsCaseInsensitive("groupPolicyContainer"))
            {
                // Checking a group node
                List<SettingsHolder> group = new List<SettingsHolder>();

                foreach (TreeNode n in node.Nodes)
                {
                    ADChangeDetails change = n.Tag as ADChangeDetails;
                    if (change == null || !change.strPropName_Full.EqualsCaseInsensitive(PrimaryPropertyName)) continue;
                    
                    // Each primary-property change becomes one holder, named by its value and
                    // keyed to its own tree node.
                    SettingsHolder obj = new SettingsHolder(GetChangeValue(change));
                    obj.GetItems()[this.PrimaryPropertyName] = new TreeNodeEntry(PrimaryPropertyName, n);
                    group.Add(obj);
                }

                // Add group node to our save collection

                if (group.Count > 0)
                {
                    // Reached only when at least one matching change was found.
                    this.events.Add(new ChangeGroup(element.strObjectType, element.strObjectPath, group));
                }
            }

            RevertTreeNode(node.Nodes);
        }
    }

    /// <summary>
    /// The GetMembers method preproceses member changes for user elements
    ///</summary>
    /// <param name="treeNode">Collection of tree nodes</param>
    private void GetMembers(TreeNodeCollection treeNode)
    {
        foreach (TreeNode node in treeNode)
        {
            ChangeTreeBuilder.PathFilter ser = new ChangeTreeBuilder.PathFilter();
            ser.Element = node.Tag as ADChangeElem;
            // Only added objects are considered; their secondary-property changes give the group
            // to look up by value.
            if (ser.Element != null && ser.Element.ctChangeType.Equals(ChangeType.ctAdd))
            {
                foreach (TreeNode item in node.Nodes)
                {
                    ADChangeDetails change = item.Tag as ADChangeDetails;
                    if (change == null || !change.strPropName_Full.Equals(SecondaryPropertyName, StringComparison.OrdinalIgnoreCase)) continue;

                    ChangeGroup group = FindGroup(GetChangeValue(change));
                    // Values naming a group that the first pass did not collect are skipped.
                    if (group == null || group.GetItems() == null) continue;
             
                    // Check if we can compare object by their path
                    IEnumerable<SettingsHolder> collection = group.GetItems().Where(ser.MatchesObjectPath);

                    // Each holder named by the added element's path gets this tree node under
                    // SecondaryPropertyName, and a later match overwrites an earlier one.
                    foreach (var n in collection)
                    {
                        //Update changes for Groups
                        n.GetItems()[SecondaryPropertyName] = new TreeNodeEntry(SecondaryPropertyName, item);
                    }
                }
            }

            GetMembers(node.Nodes);
        }
    }
    // End of method GetMembers

    private sealed class PathFilter
    {
        public ADChangeElem Element;

        internal bool MatchesObjectPath(SettingsHolder obj)
        {
            // Ordinal, case-insensitive, unlike the culture-based comparisons in
            // FindCounterpartNode.
            return Element.strObjectPath.Equals(obj.GetName(), StringComparison.OrdinalIgnoreCase);
        }
    }
}
