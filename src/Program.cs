/*
 * Collects the dated log files of yesterday, or of today when the only argument is "today", zips
 * copies of them and uploads the zip under the shop and camera ids read from app.config. It then
 * deletes the zip and the uploaded logs. Each stage catches and logs its errors, so Main itself
 * returns normally. The zip is deleted whether or not the upload worked, while the original logs
 * are deleted only after a successful upload and otherwise stay for a later run.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using NLog.Config;
using NLog.Targets;
using System.Collections.Generic;

/*
 * This script gets the logs, compresses them and uploads them to /shop_id/camera_id/
 * Uploads the log files of yesterday : 
 * USE : mono logstorage.exe (optional param: today)
 */
namespace log_storage_client
{
    class Program
    {
        static void Main(string[] args)
        {
          var logger = Utility.SetUpLogger();
          logger.Info("start processing...");
          
          //project dir
          var projectDir = Path.GetDirectoryName(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory)); 
          // app.config is parsed as JSON, not XML, and its keys contain spaces.
          var json = JObject.Parse(System.IO.File.ReadAllText(Path.Combine(projectDir, "app.config"))); // Load Json file(app.config)
          string shopId = (string)json["shop id"];
          string cameraId = (string)json["camera id"];

          // A missing id is only logged; the run goes on with it null.
          if(shopId == null) {
             logger.Error("shop id is not set");
          }
          if(cameraId == null) {
             logger.Error("camera id is not set");
          }

          //Get credential 
          string credential = (string)json["credential"];
          // Without a "credential" key the default key file name is used; SetUpCredentials
          // resolves it against the base directory.
          if(credential == null){
            credential = Constants.CREDENTIALS_FILE;
          } 
          System.Console.Write(credential + "\n");   
          Utility.SetUpCredentials(credential);
          
          List<string> resultFiles;
          try {
            // More than one argument, or any other single argument, selects yesterday's logs.
            bool isToday = (args.Length == 1) &&  (args[0] == "today");
            resultFiles = Utility.GetLogPath(Path.Combine(projectDir, Constants.LOG_DIR),isToday);
            if(resultFiles.Count == 0){
              logger.Info("nothing to upload");
              logger.Info("done");
              return;
            }
          }
          catch(Exception ex)
          {
              // A missing log directory or other listing error ends the run here, before anything
              // is staged.
              logger.Error(ex.ToString());
              logger.Info("done");
              return;
            
          }

          //---------- Compress-------------
          string compressFile = null;
          try{
            FaceCrmStorageClient faceCrmStorageClient = new FaceCrmStorageClient(shopId, cameraId);

            System.Console.Write(shopId + "\t" + cameraId + "\n");
            compressFile = Utility.Compress(resultFiles);
            
            //------------Uploading------------
            if(compressFile!=null){
            // UploadFile rethrows on failure, so the deletions below run only after a successful
            // upload.
            faceCrmStorageClient.UploadFile(logger, Constants.BUCKET_NAME, compressFile);
            System.Console.Write("Upload finish\n");

            //---------------Clean up file zip and log files----------------
            File.Delete(compressFile);
            foreach(var file in resultFiles){
              File.Delete(file);
            }
            logger.Info("Sent " + compressFile + " SUCESS");
            }
          }
          catch(Exception ex)
          {
            logger.Error(ex.ToString());
          }
            // This runs after both success and failure; File.Exists is false for a null path, so
            // it also holds when no zip was made.
            if(File.Exists(compressFile)){
              File.Delete(compressFile);
            }
             logger.Info("done");
        }
    }
}
