/*
 * Uploads one local file to a Cloud Storage bucket as an object under a prefix built from the shop
 * and camera ids given at construction. Upload failures are logged to the caller's logger and
 * rethrown.
 */
using System;
using System.IO;
using Google.Api.Gax;
using Google.Cloud.Storage.V1;
using NLog;


namespace log_storage_client
{
  public class FaceCrmStorageClient
  {
    private string shopId;
    private string cameraId;

    public FaceCrmStorageClient(string shopId, string cameraId)
    {
      this.shopId = shopId;
      this.cameraId = cameraId;
    }

    public void UploadFile(NLog.Logger logger, string bucketName, string localPath,
        string objectName = null)
    {
        // A new client is built on every call; EmulatorOrProduction targets an emulator when its
        // environment variable is set, otherwise production with default credentials.
        var storage = new StorageClientBuilder { EmulatorDetection = EmulatorDetection.EmulatorOrProduction }.Build();
        using (
            var f = File.OpenRead(localPath))
        {   
            objectName = objectName ?? Path.GetFileName(localPath);
            // Example: shop "s1", camera "c2" and local file ".../a.zip" give the object name
            // "s1/c2/a.zip".
            objectName = shopId + "/" + cameraId + "/" + objectName;
            try
            {
                storage.UploadObject(bucketName, objectName, null, f);
            }
            catch (Exception ex)
            {
                // Upload failures are logged and passed on, so the caller logs no success.
                logger.Error(ex.ToString());
                throw;
            }

        }
    }
  }
}
