using System;
using System.IO;
using EventCommonLib.ErrorProcessing;
using EventCommonLib.OnesDailyAnalysis;
using Xunit;

namespace Security.Tests.EventCommonLib
{
    public class ErrorManagerTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "i16err-" + Guid.NewGuid().ToString("N"));

        public ErrorManagerTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void OnlyNewErrorsAreReturnedAndTheReportedOnesAreRemembered()
        {
            string path = Path.Combine(folder, "LastErrors.xml");
            var first = new ErrorManager(path, TimeSpan.FromHours(25));
            first.Add(new Error(5, "Access denied", "PC1"));
            first.Add(new CollectorError { Code = 7, Message = "Log is full", Server = "PC2", EventLog = "Security" });
            Assert.Equal(2, first.GetNewErrors().Count);

            var second = new ErrorManager(path, TimeSpan.FromHours(25));
            second.AddRange(new[] { new Error(5, "ACCESS DENIED", "pc1"), new Error(5, "Access denied", "PC3") });
            var fresh = second.GetNewErrors();
            Assert.Single(fresh);
            Assert.Equal("PC3", fresh[0].Server);
        }

        [Fact]
        public void ErrorsOfEarlierDaysAreForgottenOnceTheReportHourHasCome()
        {
            string path = Path.Combine(folder, "LastErrors.xml");
            var old = new Error(5, "Access denied", "PC1") { DateTime = DateTime.Now.AddDays(-1) };
            File.WriteAllText(path, PrivaLio.XmlUtility.Obj2XmlStr(new System.Collections.Generic.List<Error> { old }));

            var beforeHour = new ErrorManager(path, TimeSpan.FromHours(25));
            beforeHour.Add(new Error(5, "Access denied", "PC1"));
            Assert.Empty(beforeHour.GetNewErrors());

            File.WriteAllText(path, PrivaLio.XmlUtility.Obj2XmlStr(new System.Collections.Generic.List<Error> { old }));
            var afterHour = new ErrorManager(path, TimeSpan.Zero);
            afterHour.Add(new Error(5, "Access denied", "PC1"));
            Assert.Single(afterHour.GetNewErrors());
        }

        [Fact]
        public void RenderErrorsPutsCollectorErrorsIntoTableRows()
        {
            var manager = new ErrorManager(Path.Combine(folder, "none.xml"), TimeSpan.Zero);
            string html = manager.RenderErrors(new System.Collections.Generic.List<Error>
            {
                new Error(1, "Plain failure", "PC1"),
                new CollectorError { Code = 2, Message = "First", Server = "PC2", EventLog = "Security" },
                new CollectorError { Code = 3, Message = "Second", Server = "PC3" },
            });
            Assert.StartsWith("Plain failure", html);
            Assert.Contains("<td class = \"light\">PC2</td><td class = \"light\">Security</td><td class = \"light\">First</td></tr>", html);
            Assert.Contains("<td class = \"dark\">PC3</td><td class = \"dark\">&nbsp;</td><td class = \"dark\">Second</td></tr>", html);
        }

        [Fact]
        public void DailyActionStateSavesAndLoads()
        {
            string path = Path.Combine(folder, "DailyState.xml");
            var state = new DailyActionState { DateTime = new DateTime(2026, 3, 1, 6, 0, 0) };
            state.LastAdevtFiles.Add("PC1-Security-1-2-3-4.adevt");
            state.Save(path);

            var loaded = new DailyActionState();
            loaded.Load(path);
            Assert.Equal(state.DateTime, loaded.DateTime);
            Assert.Equal(state.LastAdevtFiles, loaded.LastAdevtFiles);

            var missing = new DailyActionState();
            missing.Load(Path.Combine(folder, "absent.xml"));
            Assert.Empty(missing.LastAdevtFiles);
        }
    }
}
