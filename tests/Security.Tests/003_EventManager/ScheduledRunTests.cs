using System;
using ELMLib;
using ELMLib.Configuration;
using Ellavan.AuditCore;
using Xunit;

namespace Security.Tests.EventManager
{
    [Collection("AuditCore store")]
    public class ScheduledRunTests : EventManagerRun
    {
        private readonly Guid moGuid = Guid.NewGuid();

        [Fact]
        public void WithoutTheManagedObjectsRootTheRunWritesStartErrorAndCompletedWithErrors()
        {
            RunMain(SingleTaskSwitch + "=" + moGuid);

            Assert.Equal(new long[] { 2010, 2007, 2013 }, HealthEvents());
        }

        [Fact]
        public void ADueDailyReportWritesStartAndFinishAroundTheLicenceCheck()
        {
            StoreManagedObjectsRoot();
            TaskInfo task = TaskInfo.Default(new ConfigServerCommonConfiguration());
            task.Profile = moGuid.ToString();
            task.DailyReportTime = TimeSpan.Zero;
            task.Save();

            string traces = RunMain(SingleTaskSwitch + "=" + moGuid);

            Assert.Contains("License is invalid", traces);
            Assert.Equal(new long[] { 2010, 2011 }, HealthEvents());
        }
    }
}
