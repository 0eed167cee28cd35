/*
 * Checks the built log uploader from end to end by running it with mono against an empty copy of
 * the project root and a local storage emulator. The emulator comes from stubs/gcs.py and is
 * reached through STORAGE_EMULATOR_HOST. NewRoot and WriteLog set up the files, UploadedEntries
 * starts the emulator and calls Run, and then it reads back the single uploaded zip. A further
 * test points the program at a closed port so that the upload fails.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace log_storage_client
{
    // Each test runs `mono bin/logstorage.exe` in a root of its own, with the stand-in in stubs/ as storage.
    public class ProgramTests
    {
        /// <summary>
        /// These strings use the same yyyy_MM_dd pattern as the dated log names that the program
        /// looks for, and they are fixed once when the class loads.
        /// </summary>
        static readonly string Today = DateTime.Now.ToString("yyyy_MM_dd");
        static readonly string Yesterday = DateTime.Now.AddDays(-1).ToString("yyyy_MM_dd");
        static readonly string Repo = FindRepo();

        static string FindRepo()
        {
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test output folder, one parent at a time, until it reaches the
            // folder that holds src/logstorage.csproj, and treats that folder as the repository
            // root.
            while (!File.Exists(Path.Combine(dir, "src", "logstorage.csproj")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            return dir;
        }

        // A project root as the program sees it: the built bin/, app.config and logs/.
        static string NewRoot()
        {
            // A random folder under the temp path keeps each test's logs/ and bin/ apart from
            // every other test.
            var root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(root, "bin"));
            Directory.CreateDirectory(Path.Combine(root, Constants.LOG_DIR));
            foreach (var file in Directory.GetFiles(Path.Combine(Repo, "bin")))
            {
                File.Copy(file, Path.Combine(root, "bin", Path.GetFileName(file)));
            }
            // These shop and camera ids turn up again as path segments in the uploaded object's
            // name, which UploadedEntries checks.
            File.WriteAllText(Path.Combine(root, "app.config"), "{ \"shop id\": \"shop1\", \"camera id\": \"camera1\" }");
            return root;
        }

        static void WriteLog(string root, string name, string text)
        {
            File.WriteAllText(Path.Combine(root, Constants.LOG_DIR, name), text);
        }

        static void Run(string root, string emulatorHost, string args)
        {
            // Arguments are joined with a space, so an empty args string runs the program in its
            // default mode and "today" runs it in today mode.
            var start = new ProcessStartInfo("mono", Path.Combine(root, "bin", "logstorage.exe") + " " + args) { UseShellExecute = false };
            start.EnvironmentVariables["STORAGE_EMULATOR_HOST"] = emulatorHost;
            using (var process = Process.Start(start))
            {
                // The program gets two minutes to finish before the test fails, so a hung upload
                // cannot stall the test run.
                Assert.True(process.WaitForExit(120000), "the program did not end");
            }
            // The program's own folder bin/logs must hold no leftover zip after a run, whether the
            // upload worked or failed.
            Assert.Empty(Directory.GetFiles(Path.Combine(root, "bin", Constants.LOG_DIR), "*.zip", SearchOption.AllDirectories));
        }

        // Runs the program against the stand-in and returns the entries of the one object it then holds.
        static Dictionary<string, string> UploadedEntries(string root, string args)
        {
            var folder = Path.Combine(root, "objects");
            // Port 0 is passed to the emulator, and the port it actually uses is read back from
            // its output on the next lines.
            var start = new ProcessStartInfo("python3", "\"" + Path.Combine(Repo, "stubs", "gcs.py") + "\" 0 \"" + folder + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
            using (var standIn = Process.Start(start))
            {
                try
                {
                    // The first line that the emulator writes to standard output, trimmed, is used
                    // as its port on localhost.
                    Run(root, "localhost:" + standIn.StandardOutput.ReadLine().Trim(), args);
                }
                finally
                {
                    // The emulator is killed even when Run fails an assertion, so that no server
                    // process outlives the test.
                    standIn.Kill();
                }
            }
            var zip = Assert.Single(Directory.GetFiles(folder, "*", SearchOption.AllDirectories));
            // The object path is bucket/shop1/camera1/ followed by the run date, five uppercase
            // letters or digits in parentheses, and .zip. The run date is used even when
            // yesterday's logs are the ones uploaded.
            Assert.Matches("^" + Constants.BUCKET_NAME + "/shop1/camera1/" + Today + @"\([A-Z0-9]{5}\)\.zip$", zip.Substring(folder.Length + 1));
            using (var archive = ZipFile.OpenRead(zip))
            {
                // Maps each zip entry name to its text so that whole archives can be compared as
                // dictionaries.
                return archive.Entries.ToDictionary(entry => entry.FullName, entry => new StreamReader(entry.Open()).ReadToEnd());
            }
        }

        [Fact]
        public void UploadsYesterdaysLogAndItsCompanion()
        {
            var root = NewRoot();
            WriteLog(root, Yesterday + ".log", "yesterday");
            WriteLog(root, Constants.SENDIMAGEFILE_PREFIX + Yesterday + ".log", "sent images");
            WriteLog(root, Today + ".log", "today");
            WriteLog(root, "notes.txt", "other");

            // With no argument only yesterday's log and its prefixed companion are zipped. Today's
            // log and notes.txt stay out.
            var entries = UploadedEntries(root, "");

            Assert.Equal(new Dictionary<string, string> { { Yesterday + ".log", "yesterday" }, { Constants.SENDIMAGEFILE_PREFIX + Yesterday + ".log", "sent images" } }, entries);
            // Files that were uploaded are deleted from logs/, while today's file is left alone.
            Assert.True(File.Exists(Path.Combine(root, Constants.LOG_DIR, Today + ".log")));
            Assert.False(File.Exists(Path.Combine(root, Constants.LOG_DIR, Yesterday + ".log")));
            Assert.False(File.Exists(Path.Combine(root, Constants.LOG_DIR, Constants.SENDIMAGEFILE_PREFIX + Yesterday + ".log")));
        }

        [Fact]
        public void UploadsTodaysLogAlone()
        {
            var root = NewRoot();
            WriteLog(root, Yesterday + ".log", "yesterday");
            WriteLog(root, Today + ".log", "today");

            var entries = UploadedEntries(root, "today");

            Assert.Equal(new Dictionary<string, string> { { Today + ".log", "today" } }, entries);
            Assert.True(File.Exists(Path.Combine(root, Constants.LOG_DIR, Yesterday + ".log")));
        }

        [Fact]
        public void FailedUploadIsLoggedAsAnErrorAndNotAsSuccess()
        {
            var root = NewRoot();
            WriteLog(root, Today + ".log", "today");
            // Binding to port 0 and then stopping the listener gives a local port that nothing
            // listens on, so the program's connection fails.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            Run(root, "localhost:" + port, "today");

            // The program writes its own run log as a storage_*.log file in bin/logs, and this
            // test expects exactly one such file.
            var log = Assert.Single(Directory.GetFiles(Path.Combine(root, "bin", Constants.LOG_DIR), "storage_*"));
            Assert.EndsWith(".log", log);
            var text = File.ReadAllText(log);
            Assert.Contains("|ERROR|", text);
            Assert.DoesNotContain("SUCESS", text);
            // The log that was not uploaded stays in logs/.
            Assert.Equal("today", File.ReadAllText(Path.Combine(root, Constants.LOG_DIR, Today + ".log")));
        }
    }
}
