// Stand-in for the maker's Talmevik.Common library (not part of this product): only the logger, log levels and
// document copy that the linking files call.
using System;
using System.IO;

namespace Talmevik.Common.Enums
{
    public enum ErrorLogLevel
    {
        Error,
        Warn
    }
}

namespace Talmevik.Common.Logger
{
    using Talmevik.Common.Enums;

    public static class ErrorLogger
    {
        public static string LogFile { get; set; } = Path.Combine(Path.GetTempPath(), "Talmevik.LinkingMedinetAdapter.log");

        public static void WriteLog(Exception ex, ErrorLogLevel level)
        {
            WriteLog(ex.ToString(), level);
        }

        public static void WriteLog(string message, ErrorLogLevel level)
        {
            File.AppendAllText(LogFile, string.Format("{0:yyyy-MM-dd HH:mm:ss} [{1}] {2}{3}", DateTime.Now, level, message, Environment.NewLine));
        }
    }
}

namespace Talmevik.Common.Utils
{
    public static class GeneralUtils
    {
        public static string CopyDocument(string sourceFile, string destFileName, string destFolder)
        {
            Directory.CreateDirectory(destFolder);
            string destFile = Path.Combine(destFolder, destFileName);
            File.Copy(sourceFile, destFile, true);
            return destFile;
        }
    }
}
