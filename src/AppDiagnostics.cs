/*
 * Appends a timestamped entry, with the area and the full exception text, to velneno.log in the
 * data directory, and swallows any failure so logging never throws to its caller.
 */
using System;
using System.IO;
using System.Text;

namespace VelneNo
{
    internal static class AppDiagnostics
    {
        public static void Write(string area, Exception error)
        {
            try
            {
                Directory.CreateDirectory(AppSettings.DataDir);
                string path = Path.Combine(AppSettings.DataDir, "velneno.log");
                // Once the log exceeds 512000 bytes it is renamed to velneno.log.old, replacing
                // any earlier .old file, so at most two log files exist.
                if (File.Exists(path) && new FileInfo(path).Length > 512000)
                {
                    string old = path + ".old";
                    if (File.Exists(old)) File.Delete(old);
                    File.Move(path, old);
                }
                File.AppendAllText(path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " | " + area + " | " + error.ToString() + Environment.NewLine, Encoding.UTF8);
            }
            catch
            {
                // Diagnostické zaznamenávání nesmí nikdy samo shodit hlavní aplikaci.
            }
        }
    }
}
