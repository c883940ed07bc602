using System;

namespace Data
{
    public static class ConstantName
    {
        /// <summary>
        /// The back-end server, read once from the SERVER_URL environment variable.
        /// </summary>
        public static readonly string ServerUrl = (Environment.GetEnvironmentVariable("SERVER_URL") ?? "http://localhost:5080").TrimEnd('/');

        public const string OfflineDbFileName = "wsmdb.db";

        /// <summary>
        /// Sentinel "emails" that no account can hold: the automatic sign-in of the last account,
        /// and the test sign-in of seafarer.Auth.
        /// </summary>
        public const string AutoLoginName = "#autologin#";
        public const string TestLoginName = "#testlogin#";
        public const long TestLoginCrewID = 999999;
    }
}
