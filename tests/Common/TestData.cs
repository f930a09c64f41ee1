using System.IO;
using System.Reflection;
using ESECCrmi;

namespace Security.Tests
{
    /// <summary>
    /// Puts fresh copies of the shipped data files back before a test touches them. Config reads
    /// crmiini.xml beside ESECCrmi.dll once per process, so the paths stay the same; only the files
    /// under them are laid anew from the shipped copies in Pristine\.
    /// </summary>
    internal static class TestData
    {
        internal static readonly string Pristine =
            Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Pristine");

        /// <summary>Lays the whole Data folder anew, removing what tests added to it.</summary>
        internal static void Fresh()
        {
            string data = Config.DataFolder.Replace('\\', Path.DirectorySeparatorChar);
            if (Directory.Exists(data))
                Directory.Delete(data, true);
            foreach (string file in Directory.GetFiles(Pristine, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(data, file.Substring(Pristine.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
            foreach (string folder in new[] { "Policies", "General", "Agent" })
                Directory.CreateDirectory(Path.Combine(data, folder));
        }
    }
}
