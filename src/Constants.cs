namespace log_storage_client
{
    public static class Constants
    {
        public const string LOG_DIR = "logs";
        public const string BUCKET_NAME = "face-crm-log";
        /// <summary>
        /// The environment variable that names the credentials file; Utility.SetUpCredentials sets it when it is unset.
        /// </summary>
        public const string CREDENTIALS_ENV = "GOOGLE_APPLICATION_CREDENTIALS";
        public const string CREDENTIALS_FILE = "service-account-key.json";
        public const string SENDIMAGEFILE_PREFIX = "sendfile_";
        
    }

}
