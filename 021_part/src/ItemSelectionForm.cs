/*
 * Dialog that offers the values of a string dictionary in a combo box, preselects one entry and
 * returns the chosen text. The dictionary keys are ignored. The OK button's dialog result is OK,
 * and its click handler also closes the form.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

/// <summary>
/// Item selection dialog
/// </summary>
public sealed partial class ItemSelectionForm : Form
{
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="name"></param>
    /// <param name="items"></param>
    public ItemSelectionForm(string name, Dictionary<string, string> items)
    {
        InitializeComponent();

        // Only the values are kept, in the dictionary's enumeration order.
        List<string> values = new List<string>();
        foreach (string value in items.Values)
        {
            values.Add(value);
        }
        this.cbManageServer.Items.AddRange(values.ToArray());

        if (this.cbManageServer.Items.Count > 0)
        {
            // Preselects the entry equal to StringResources.GetFirstText() when the list contains
            // it, otherwise the first entry. When there are no items, nothing is preselected.
            if (this.cbManageServer.Items.Contains(StringResources.GetFirstText()))
            {
                this.cbManageServer.Text = this.cbManageServer.Items[this.cbManageServer.Items.IndexOf(StringResources.GetFirstText())].ToString();
            }
            else
            {
                this.cbManageServer.Text = this.cbManageServer.Items[0].ToString();
            }
        }
        // The name argument is substituted into the localized prompt format.
        this.promptLabel.Text = string.Format(LocalizedStrings.GetMessage30(), name);
    }

    /// <summary>
    /// Returns selected item
    /// </summary>
    /// <returns></returns>
    public string GetSelectedItem()
    {
        // Returns the combo box's current text rather than the selected item.
        return this.cbManageServer.Text;
    }

    /// <summary>
    /// btnOk_Click
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnOk_Click(object sender, EventArgs e)
    {
        this.Close();
    }
}
