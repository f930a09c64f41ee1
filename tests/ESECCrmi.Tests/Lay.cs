using System.IO;

namespace ESECCrmi.Tests
{
    /// <summary>Writes a test's own content over one data file (the path as Config gives it).</summary>
    internal static class Lay
    {
        internal static void File(string configPath, string xml)
        {
            System.IO.File.WriteAllText(configPath.Replace('\\', Path.DirectorySeparatorChar), xml);
        }

        internal static void Remove(string configPath)
        {
            System.IO.File.Delete(configPath.Replace('\\', Path.DirectorySeparatorChar));
        }

        internal static string Read(string configPath)
        {
            return System.IO.File.ReadAllText(configPath.Replace('\\', Path.DirectorySeparatorChar));
        }
    }
}
