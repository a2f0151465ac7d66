using System;
using System.IO;
using System.Linq;
using PrivaLio.TaskScheduler;
using Xunit;

namespace Security.Tests.PrivaLioTests
{
    // CScheduledTaskMaster keeps its job name in a static field, and the stand-in's folder is
    // named by an environment variable.
    [Collection("PrivaLio scheduler")]
    public class SchedulerTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "pl-tasks-" + Guid.NewGuid().ToString("N"));

        public SchedulerTests()
        {
            Environment.SetEnvironmentVariable("TASKSCHEDULER_STANDIN_DIR", dir);
            CScheduledTaskMaster.SetJobName("Inactive Users Tracker");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("TASKSCHEDULER_STANDIN_DIR", null);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void CreateScheduledTaskSavesADailyTriggerAndTheTaskSettings()
        {
            string err = string.Empty;
            bool created = CScheduledTaskMaster.CreateScheduledTask("/mo=guid", true, true, "svc", "pw", "/opt/app/Tracker.exe", "/opt/app",
                new DateTime(2024, 5, 1, 22, 30, 0), 15, 120, ref err);

            Assert.True(created, err);
            Assert.True(CScheduledTaskMaster.IsCreated);
            var trigger = (DailyTrigger)CScheduledTaskMaster.GetTaskTriggersList().Single();
            Assert.Equal(1, trigger.DaysInterval);
            Assert.Equal(15, trigger.IntervalMinutes);
            Assert.Equal(120, trigger.DurationMinutes);
            Assert.Equal("/mo=guid", CScheduledTaskMaster.GetCmdLineParameters());
            Assert.False(CScheduledTaskMaster.Disabled);
            Assert.Equal("svc", CScheduledTaskMaster.GetAccountInformation());
        }

        [Fact]
        public void AMonthlyTriggerKeepsItsDaysWeeksAndMonths()
        {
            using (var tasks = new ScheduledTasks())
            using (Task task = tasks.CreateTask("Monthly report"))
            {
                task.Triggers.Add(new MonthlyDOWTrigger(6, 0, DaysOfTheWeek.Monday | DaysOfTheWeek.Friday, WhichWeek.LastWeek, MonthsOfTheYear.March | MonthsOfTheYear.June));
                task.Save();
            }

            using (var tasks = new ScheduledTasks())
            using (Task task = tasks.OpenTask("Monthly report"))
            {
                var trigger = (MonthlyDOWTrigger)task.Triggers[0];
                Assert.Equal(DaysOfTheWeek.Monday | DaysOfTheWeek.Friday, trigger.WeekDays);
                Assert.Equal((short)WhichWeek.LastWeek, trigger.WhichWeeks);
                Assert.Equal(MonthsOfTheYear.March | MonthsOfTheYear.June, trigger.Months);
            }
        }
    }
}
