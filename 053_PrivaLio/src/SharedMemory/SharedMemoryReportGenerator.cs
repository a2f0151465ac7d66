using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace PrivaLio.SharedMemory
{
    public class SharedMemoryReportGenerator
    {
        private SharedMemoryClass sharedMemory;
        private BackgroundWorker bkgWorker;
        private Timer timer;
        public SharedMemoryReportGenerator(string sharedMemorySource , int reportProgressInterval)
        {
            bkgWorker = new BackgroundWorker();
            bkgWorker.WorkerReportsProgress = true;
            bkgWorker.WorkerSupportsCancellation = true;
            bkgWorker.RunWorkerCompleted += bkgWorker_RunWorkerCompleted;

            timer = new Timer();
            timer.Interval = reportProgressInterval;
            timer.Tick += TimerTick;

            sharedMemory = new SharedMemoryClass(sharedMemorySource);
        }

        public event DoWorkEventHandler DoWork
        {
            add { bkgWorker.DoWork += value.Invoke; }
            remove { bkgWorker.DoWork -= value.Invoke; }
        }

        public event RunWorkerCompletedEventHandler RunWorkerComleted
        {
            add { bkgWorker.RunWorkerCompleted += value.Invoke; }
            remove { bkgWorker.RunWorkerCompleted -= value.Invoke; }
        }

        public event ProgressChangedEventHandler ProgressChanged
        {
            add { bkgWorker.ProgressChanged += value.Invoke; }
            remove { bkgWorker.ProgressChanged -= value.Invoke; }
        }

        public void RunWorkerAsync()
        {
            StartWork();
            bkgWorker.RunWorkerAsync();
        }

        public void RunWorkerAsync(object argument)
        {
            StartWork();
            bkgWorker.RunWorkerAsync(argument);
        }

        private void ReportProgress(int progressPercentage)
        {
            bkgWorker.ReportProgress(progressPercentage);
        }
        private void ReportProgress(int progressPercentage, object userState)
        {
            bkgWorker.ReportProgress(progressPercentage, userState);
        }

        public void TimerTick(object sender, EventArgs e)
        {
            ProgressReporting();
        }
        public void ProgressReporting()
        {            
            int percentProgress = 0;
            string status = string.Empty;
            string progressMethod = string.Empty;
            string pbStyle = "";
            int pb_min = 0;
            int pb_max = 0;

            try
            {
                GetSmData(ref percentProgress, ref status, ref pb_min, ref pb_max, progressMethod, ref pbStyle);
                var args = new PercentCompletedEventArgs();
                args.PercentCompleted = percentProgress;
                args.Status = status;
                args.PB_min = pb_min;
                args.PB_max = pb_max;
                args.pbStyle = pbStyle;
                bkgWorker.ReportProgress(percentProgress, args);
            }
            catch { }

        }

        private void GetSmData(ref int percentProgress, ref string status, ref int pb_min, ref int pb_max, string progressMethod, ref string pbStyle)
        {
            string strSmData;
            string[] smData;
            try
            {
                strSmData = (string)sharedMemory.ReadFromSM<string>();
                if (!string.IsNullOrEmpty(strSmData))
                {
                    smData = strSmData.Split('#');
                    int.TryParse(smData[1].ToString(), out percentProgress);
                    int.TryParse(smData[2].ToString(), out pb_min);
                    int.TryParse(smData[3].ToString(), out pb_max);
                    pbStyle = smData[4].ToString();
                    status = smData[0];
                }
            }
            catch { } 
        }
        private void StartWork()
        {
            timer.Enabled = true;
            sharedMemory.BeginUsingShared_File();
        }

        void bkgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            timer.Enabled = false;
        }
    }
}
