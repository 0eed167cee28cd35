using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace log_storage_client
{
    public class UtilityTests
    {
        [Fact]
        public void GetLogPathForTodayTakesTodaysLogAlone()
        {
            var logDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(logDir);
            var today = Path.Combine(logDir, DateTime.Now.ToString("yyyy_MM_dd") + ".log");
            File.WriteAllText(Path.Combine(logDir, DateTime.Now.AddDays(-1).ToString("yyyy_MM_dd") + ".log"), "yesterday");
            File.WriteAllText(today, "today");
            File.WriteAllText(Path.Combine(logDir, "notes.log"), "other");

            Assert.Equal(new List<string> { today }, Utility.GetLogPath(logDir, true));
        }
    }
}
