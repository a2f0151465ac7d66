/*
 * Runs a user-collection pass in the ILongTask shape. The constructor stores the progress bar,
 * finder, task info, output lists and report template. RunTask hands them all to
 * CInactiveAccFinder.CollectUsers and keeps the result for returnValue.
 */
using System.Collections;
using PrivaLio.ADInactUserTracker;
using Ellavan.IUT.Library;

namespace PrivaLio
{
	public class LongTaskCollectUsers: ILongTask
	{
		private bool m_bReturnValue;

		private ProgressBarF   m_wndProgress;
		private CInactiveAccFinder m_pClass;
		private CTaskInfo m_TaskInfo;
		private ArrayList       m_lstUsers;
		private ArrayList       m_lstFailedDC;
		public  bool            m_bFullVersion;
		public  string          template_report;

		public LongTaskCollectUsers(ProgressBarF pbar,
			CInactiveAccFinder pclass,
			CTaskInfo m_TaskInfo, 
			ArrayList lstUsers, 
			ArrayList lstFailedDC,
			bool m_bFullVersion,
			string reptemplate)
		{
			this.m_TaskInfo = m_TaskInfo;
			m_lstUsers = lstUsers;
			m_lstFailedDC = lstFailedDC;
			m_pClass = pclass;

			this.m_bFullVersion = m_bFullVersion;

			this.template_report=reptemplate;

			if	(pbar != null)
			m_wndProgress = pbar;
		}

		public bool returnValue
		{
			get { return m_bReturnValue; }
		}

		public void RunTask()
		{
			m_bReturnValue = m_pClass.CollectUsers(m_wndProgress, m_TaskInfo, m_lstUsers, m_lstFailedDC, this.m_bFullVersion, this.template_report);

			if	(m_wndProgress != null)
			{
				m_wndProgress.Complete();
				// Afterwards the bar is marked complete and released, so a second RunTask passes a
				// null progress bar to CollectUsers.
				m_wndProgress = null;
			}
			
		}

		public void CancelTask()
		{
			// Cancelling only raises a flag on the finder; nothing here interrupts a RunTask
			// already in progress.
			m_pClass.isCanceled = true;
		}
	}
}
