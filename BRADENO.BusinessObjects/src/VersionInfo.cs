using System;
using System.IO;

namespace BRADENO.BusinessObjects
{
    /// <summary>
    /// Name, version and build date of the program, written into the head of every data file.
    /// </summary>
    public static class VersionInfo
    {
        public const string ProgramName = "BRADENO";

        public static string ProgramVersion { get; } = typeof(VersionInfo).Assembly.GetName().Version.ToString();

        public static DateTime ProgramDate { get; } = File.GetLastWriteTime(typeof(VersionInfo).Assembly.Location);

        public static string Bitness => Environment.Is64BitProcess ? "64 bit" : "32 bit";
    }
}
