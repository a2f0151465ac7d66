using System;
using System.Collections;
using System.IO;
using System.Text;
using PrivaLio;
using PrivaLio.Controls.Scheduler;
using PrivaLio.DataBase.SC;
using PrivaLio.GPO;
using Xunit;

namespace Security.Tests.PrivaLioTests
{
    public class XmlAndTemplateTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "pl-xml-" + Guid.NewGuid().ToString("N"));

        public XmlAndTemplateTests() => Directory.CreateDirectory(dir);

        public void Dispose() => Directory.Delete(dir, true);

        [Fact]
        public void XmlUtilityAndDeepCopyRoundTripAnObject()
        {
            var schedule = new MonthScheduleInfo { DayOfMonth = 15 };
            schedule.Months.Add(Month.March, true);
            schedule.Months.Add(Month.April, false);
            string file = Path.Combine(dir, "sub", "schedule.xml");

            Assert.True(XmlUtility.WriteToFile(XmlUtility.Obj2XmlStr(schedule), file));
            var back = XmlUtility.XmlStr2Obj<MonthScheduleInfo>(XmlUtility.ReadFromFile(file));

            Assert.Equal(15, back.DayOfMonth);
            Assert.True(back.Months[Month.March]);
            Assert.False(back.Months[Month.April]);

            var change = new SCChangeElem { strObjectPath = @"HKLM\SOFTWARE\Test" };
            change.arrDetails.Add("value");
            var copy = (SCChangeElem)DeepCopy.Copy(change);
            Assert.Equal(change.strObjectPath, copy.strObjectPath);
            Assert.NotSame(change.arrDetails, copy.arrDetails);
            Assert.Equal("value", copy.arrDetails[0]);
        }

        [Fact]
        public void IniFileWriterAndTemplateFileEditAGptTmplInf()
        {
            // The template file is reached as \\dc\sysvol\domain\Policies\{id}\...; the "dc" here is
            // this test's folder, which MONO_IOMAP turns into a local path.
            const string policy = "{31B2F340-016D-11D2-945F-00C04FB984F9}";
            string secEdit = Path.Combine(dir, "sysvol", "corp.local", "Policies", policy, "MACHINE", "Microsoft", "Windows NT", "SecEdit");
            Directory.CreateDirectory(secEdit);
            string file = Path.Combine(secEdit, "GptTmpl.inf");
            File.WriteAllText(file, "[Unicode]\r\nUnicode=yes\r\n[System Access]\r\nMinimumPasswordAge = 1\r\n[Version]\r\nsignature=\"$CHICAGO$\"\r\nRevision=1\r\n", Encoding.Unicode);

            IniFileWriter.WriteValueInf(file, "System Access", "MaximumPasswordAge", "MaximumPasswordAge = 42", "", " =");
            Assert.Equal("MaximumPasswordAge = 42", IniFileWriter.ReadValueInf(file, "System Access", "MaximumPasswordAge", "", " ="));
            Assert.Equal(new[] { "MinimumPasswordAge = 1", "MaximumPasswordAge = 42" }, IniFileWriter.EnumValuesInf(file, "System Access"));

            var template = new PolicyDCTemplateFile("corp.local", dir, policy);
            template.ReadFile();
            Assert.True(template.Read_Success);
            Assert.Equal("42", template.GetValue("[System Access]", "MaximumPasswordAge", ""));
            Assert.True(template.SetValue("[System Access]", "MinimumPasswordAge", "3"));
            template.WriteFile();
            Assert.True(template.Write_Success, template.Error);

            string written = File.ReadAllText(file);
            Assert.Contains("MinimumPasswordAge=3", written);
            Assert.Contains("MaximumPasswordAge=42", written);
            Assert.StartsWith("[Unicode]", written);
        }
    }
}
