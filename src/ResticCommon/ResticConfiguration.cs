namespace ResticCommon
{
    /// <summary>
    /// Where the repository is and how to open it. Environment holds extra variables for restic,
    /// such as RESTIC_FROM_REPOSITORY and RESTIC_FROM_PASSWORD for copy.
    /// </summary>
    public class ResticConfiguration
    {
        public string Repository { get; set; }

        public string Password { get; set; }

        public Dictionary<string, string> Environment { get; set; }
    }
}
