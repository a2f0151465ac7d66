using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ELMLib;
using ELMLib.Configuration;

namespace EventManager.UI
{
	/// <summary>
	/// The task list: the tasks it is given, each by its managed object's name; Open (or a double
	/// click) shows the chosen task's settings in MainDlg.
	/// </summary>
	public class SingeUI : Form
	{
		private readonly List<TaskInfo> tasks;
		private readonly ConfigServerCommonConfiguration commonConfig;
		private readonly ListBox tasksList = new ListBox { Dock = DockStyle.Fill };

		public SingeUI(List<TaskInfo> tasks, ConfigServerCommonConfiguration commonConfig)
		{
			this.tasks = tasks;
			this.commonConfig = commonConfig;
			var open = new Button { Text = "Open", Dock = DockStyle.Bottom };
			open.Click += (s, e) => OpenSelected();
			tasksList.DoubleClick += (s, e) => OpenSelected();
			foreach (TaskInfo task in tasks)
				tasksList.Items.Add(sessioninterfaces.Shared_Methods.ConvertEncodedManObjNameToNormal(task.Profile));
			if (tasksList.Items.Count > 0)
				tasksList.SelectedIndex = 0;
			Controls.Add(tasksList);
			Controls.Add(open);
			Text = ProductInfo.GetProductInfo().ProductName;
		}

		public ListBox TasksList
		{
			get { return tasksList; }
		}

		private void OpenSelected()
		{
			if (tasksList.SelectedIndex < 0)
				return;
			using (var dialog = new MainDlg(commonConfig, tasks[tasksList.SelectedIndex]))
				dialog.ShowDialog(this);
		}
	}
}
