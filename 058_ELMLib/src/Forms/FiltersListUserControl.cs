using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ELMLib.Forms
{
    /// <summary>
    /// Lists a rule's filters (name, event log) and adds, edits and removes them in the list it is given,
    /// each through FilterEditor.
    /// </summary>
    public class FiltersListUserControl : UserControl
    {
        private readonly ListView listView = new ListView();
        private readonly Button addButton = new Button();
        private readonly Button editButton = new Button();
        private readonly Button removeButton = new Button();
        private List<Filter> filters = new List<Filter>();
        private bool isFull = true;

        public FiltersListUserControl()
        {
            listView.View = View.Details;
            listView.FullRowSelect = true;
            listView.MultiSelect = false;
            listView.Columns.Add("Name", 200);
            listView.Columns.Add("EventLog", 200);
            listView.Dock = DockStyle.Fill;
            listView.DoubleClick += (s, e) => EditSelected();
            addButton.Text = "Add";
            editButton.Text = "Edit";
            removeButton.Text = "Remove";
            addButton.Click += (s, e) => AddFilter();
            editButton.Click += (s, e) => EditSelected();
            removeButton.Click += (s, e) => RemoveSelected();
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 32 };
            buttons.Controls.AddRange(new Control[] { addButton, editButton, removeButton });
            Controls.Add(listView);
            Controls.Add(buttons);
        }

        public ListView FiltersListViewControl
        {
            get { return listView; }
        }

        public bool IsFreeVerWindowShowed { get; set; }

        public bool ShowDetails { get; set; }

        public bool ShowScopeControls { get; set; }

        /// <summary>
        /// Shows the filters of the list given; edits change that list and its filters.
        /// </summary>
        public void Initialaze(List<Filter> filterList, string caption, bool isFullVersion)
        {
            filters = filterList;
            isFull = isFullVersion;
            Text = caption;
            listView.Items.Clear();
            foreach (Filter filter in filters)
                listView.Items.Add(CreateItem(filter));
        }

        private static ListViewItem CreateItem(Filter filter)
        {
            var item = new ListViewItem(new[] { filter.Name, filter.EventLog }) { Tag = filter };
            item.Checked = filter.Enabled;
            return item;
        }

        private void AddFilter()
        {
            var filter = new Filter();
            using (var editor = new FilterEditor(filter, !ShowDetails, isFull))
            {
                if (editor.ShowDialog(this) != DialogResult.OK)
                    return;
            }
            filters.Add(filter);
            listView.Items.Add(CreateItem(filter));
        }

        private void EditSelected()
        {
            if (listView.SelectedItems.Count == 0)
                return;
            ListViewItem item = listView.SelectedItems[0];
            var filter = (Filter)item.Tag;
            using (var editor = new FilterEditor(filter, !ShowDetails, isFull))
            {
                if (editor.ShowDialog(this) != DialogResult.OK)
                    return;
            }
            item.SubItems[0].Text = filter.Name;
            item.SubItems[1].Text = filter.EventLog;
        }

        private void RemoveSelected()
        {
            if (listView.SelectedItems.Count == 0)
                return;
            ListViewItem item = listView.SelectedItems[0];
            filters.Remove((Filter)item.Tag);
            listView.Items.Remove(item);
        }
    }
}
