namespace AutoMate.Plugins.Azure.Runtime
{
    /// <summary>
    /// Arguments for formatting an azure error
    /// </summary>
    public class ErrorArgs
    {
        /// <summary>
        /// Name of activity
        /// </summary>
        public string Activity { get; set; }

        /// <summary>
        /// Container name
        /// </summary>
        public string Container { get; set; }

        /// <summary>
        /// Blob name
        /// </summary>
        public string Blob { get; set; }

        /// <summary>
        /// Resource name
        /// </summary>
        public string Resource { get; set; }
    }
}
