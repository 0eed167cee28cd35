/*
 * Helpers for the log upload run: they point the Google credentials variable at a key file, set up
 * an NLog file logger, pick the dated log files for one day and stage copies of them into a
 * randomly named zip. Program calls them in that order, passing the list from GetLogPath to
 * Compress and uploading the zip path it returns.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using NLog.Config;
using NLog.Targets;
using System.Linq;
using System.Globalization;

namespace log_storage_client
{
    public class Utility
    {

      public static bool SetUpCredentials(string credential)
      {
        string RootFolder = AppDomain.CurrentDomain.BaseDirectory;
        string envName = Constants.CREDENTIALS_ENV;
        // A value already in the environment wins over the configured file.
        if (Environment.GetEnvironmentVariable(envName) == null)
        {
            // This is plain concatenation, so credential must be a path relative to the base
            // directory.
            string envValue = RootFolder + credential;
            Environment.SetEnvironmentVariable(envName, envValue);
        }
        return true;
      }




      public static Logger SetUpLogger()
      {
        var logName = "storage";
        // The date here is day-then-month, so the name never parses in GetLogPath's yyyy_MM_dd
        // form and the tool's own log is not collected. LOG_DIR is relative, so it resolves
        // against the working directory.
        logName += DateTime.Now.ToString("_yyyy_dd_MM") + ".log";
        var logDir = Path.Combine(Constants.LOG_DIR,logName);

        var config = new NLog.Config.LoggingConfiguration();
        var logfile = new NLog.Targets.FileTarget("logfile") { FileName = logDir };

        // Every level from Debug up, for all loggers, goes to this one file.
        config.AddRule(LogLevel.Debug, LogLevel.Fatal, logfile, "*");
        NLog.LogManager.Configuration = config;
        return NLog.LogManager.GetCurrentClassLogger();

      }

      public static List<string> GetLogPath(string logDir, bool isToday)
      {
        List<string> resultFiles = new List<string>();
        string[] files = Directory.GetFiles(logDir, "*.log", SearchOption.TopDirectoryOnly);

        foreach (var file in files){   
          var fileName = Path.GetFileName(file);
          DateTime parsedDate;
          // Only names of the exact form yyyy_MM_dd.log pass; names carrying the sendfile_ prefix
          // fail here and are added only as companions below.
          if (DateTime.TryParseExact(Path.GetFileNameWithoutExtension(fileName), "yyyy_MM_dd",null, System.Globalization.DateTimeStyles.None, out parsedDate))
          {
            DateTime curDate = DateTime.Now;

            if (isToday)
            {
              // The match is by calendar day, so the time of day of the run doesn't matter.
              if(curDate.Year == parsedDate.Year && curDate.Month == parsedDate.Month && curDate.Day == parsedDate.Day){
                resultFiles.Add(file);
              }
            }
            else {
              // Only this branch adds the sendfile_ companion; a "today" run collects the dated
              // logs alone.
              DateTime yesterDay = curDate.AddDays(-1);
              if(yesterDay.Year == parsedDate.Year && yesterDay.Month == parsedDate.Month && yesterDay.Day == parsedDate.Day){
                //log file 
                resultFiles.Add(file);

                //in param log file, when there is one
                var sendFile = Path.Combine(logDir, Constants.SENDIMAGEFILE_PREFIX + fileName);
                if(File.Exists(sendFile)){
                  resultFiles.Add(sendFile);
                }
              }
            }
          }

        }
        return resultFiles;
      }
      public static string Compress(List<string> listFile){

        // Null yields null, which Program treats as nothing to upload.
        if(listFile==null){
          return null;
        }

        // The staging folder is under the base directory, while Program reads logs from two levels
        // above it; File.Copy carries the files across.
        string LogFolder = AppDomain.CurrentDomain.BaseDirectory;
        System.Globalization.CultureInfo invariantCulture = System.Globalization.CultureInfo.InvariantCulture;
        // The staging folder is named after the current date, for example logs/yyyy_MM_dd under
        // the base directory.
        string path = Path.Combine(LogFolder,Constants.LOG_DIR,DateTime.Now.ToString("yyyy_MM_dd",invariantCulture));

        foreach(var file in listFile){
          System.Console.Write(file + "\n");
          var name = Path.GetFileName(file);
          System.IO.Directory.CreateDirectory(path);
          // File.Copy is called without overwrite, so it throws if a file of the same name is
          // already in the staging folder.
          string pathTag = Path.Combine(path, name);
          // The files are copied, not moved, so the originals stay if the zip or upload fails later;
          // Program deletes them once the upload has succeeded.
          File.Copy(file,pathTag);
        }
        var tempFilename = path + ".zip";

        Random random = new Random();
          // Five characters drawn from 36 letters and digits keep repeated runs on one day from
          // reusing a zip name.
          string tmpRandomOut = new string(Enumerable.Repeat("ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789",5).Select(s => s[random.Next(s.Length)]).ToArray());
          // Example: the staging path .../logs/yyyy_MM_dd gives .../logs/yyyy_MM_dd(K3Q9Z).zip,
          // which sits beside the folder and not inside it, so the zip is not part of its own
          // input.
          tempFilename = Path.Combine(Path.GetDirectoryName(tempFilename), Path.GetFileNameWithoutExtension(tempFilename))+"("  + tmpRandomOut+")"+".zip";
      
        ZipFile.CreateFromDirectory(path, tempFilename);
        // The staged copies are removed once zipped; the originals stay until Program deletes them
        // after the upload.
        Directory.Delete(path, true);
        return tempFilename;
      }

    }
}
