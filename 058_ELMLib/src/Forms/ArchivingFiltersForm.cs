using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace ELMLib.Forms
{
    /// <summary>
    /// Edits the filters of a task's archiving rules: the rule chosen above, its filters in the list
    /// below; edits change the rules' own filter lists.
    /// </summary>
    public class ArchivingFiltersForm : Form
    {
        private readonly ComboBox rulesBox = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly FiltersListUserControl filtersList = new FiltersListUserControl { Dock = DockStyle.Fill };
        private readonly List<Rule> rules;

        public ArchivingFiltersForm(RuleCollection ruleCollection)
        {
            rules = ruleCollection.Where(r => r.Type == RuleType.Archiving).ToList();
            var close = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Controls.Add(filtersList);
            Controls.Add(rulesBox);
            Controls.Add(close);
            AcceptButton = close;
            Width = 600;
            Height = 400;
            foreach (Rule rule in rules)
                rulesBox.Items.Add(rule.Name);
            rulesBox.SelectedIndexChanged += (s, e) =>
                filtersList.Initialaze(rules[rulesBox.SelectedIndex].IncludingFilters, rules[rulesBox.SelectedIndex].Name, ProductInfo.GetProductInfo().IsFullVersion);
            if (rules.Count > 0)
                rulesBox.SelectedIndex = 0;
        }
    }
}
