using System.Globalization;

namespace StatusComm.StatusMonitorComm
{
    /// <summary>
    /// The console's side of the link to the status monitor plug-in, and what the status pages
    /// share.
    /// </summary>
    public static class MonitorComm
    {
        /// <summary>
        /// The count with the current culture's digit grouping, e.g. 12345 gives "12,345" in en-US.
        /// </summary>
        public static string FormatNumber(int number)
        {
            return number.ToString("N0", CultureInfo.CurrentCulture);
        }
    }
}
