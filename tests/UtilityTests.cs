/*
 * Tests Utility.GetLogPath, which picks full log paths out of a log folder, with true meaning
 * today's log and false meaning yesterday's log plus its optional companion.
 */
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
            // This name is not a yyyy_MM_dd date, so it must never be picked even though it ends
            // in .log.
            File.WriteAllText(Path.Combine(logDir, "notes.log"), "other");

            Assert.Equal(new List<string> { today }, Utility.GetLogPath(logDir, true));
        }

        [Fact]
        public void GetLogPathForYesterdayTakesYesterdaysLogAndItsSendfileCompanion()
        {
            var logDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(logDir);
            var name = DateTime.Now.AddDays(-1).ToString("yyyy_MM_dd") + ".log";
            var yesterday = Path.Combine(logDir, name);
            var companion = Path.Combine(logDir, Constants.SENDIMAGEFILE_PREFIX + name);
            File.WriteAllText(yesterday, "yesterday");
            File.WriteAllText(companion, "sent images");
            File.WriteAllText(Path.Combine(logDir, DateTime.Now.ToString("yyyy_MM_dd") + ".log"), "today");

            var result = Utility.GetLogPath(logDir, false);

            // The order is checked, so yesterday's log must come first and its companion second.
            Assert.Equal(new List<string> { yesterday, companion }, result);
            Assert.All(result, file => Assert.True(File.Exists(file), file));

            // Once the companion is removed, only yesterday's log comes back, which shows the
            // companion is optional and is not required for the log itself to be picked.
            File.Delete(companion);
            Assert.Equal(new List<string> { yesterday }, Utility.GetLogPath(logDir, false));
        }
    }
}
