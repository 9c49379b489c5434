// The folder where the stand-ins keep their data (player preferences, the servers' files); the host sets it.
using System.IO;

namespace Stubs
{
    public static class WorkFolder
    {
        public static string Root = Path.Combine(Path.GetTempPath(), "app360-work");

        /// A sub-folder of the work folder, made when missing.
        public static string Sub(string name)
        {
            return Directory.CreateDirectory(Path.Combine(Root, name)).FullName;
        }
    }
}
