namespace log_storage_client
{
    public static class Constants
    {
        public const string LOG_DIR = "logs";
        public const string BUCKET_NAME = "face-crm-log";
        /// <summary>
        /// This is the same variable name that Utility.SetUpCredentials spells out directly.
        /// </summary>
        public const string CREDENTIALS_ENV = "GOOGLE_APPLICATION_CREDENTIALS";
        public const string CREDENTIALS_FILE = "service-account-key.json";
        public const string SENDIMAGEFILE_PATH = "sendfile_";
        
    }

}
