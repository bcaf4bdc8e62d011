// Stands in for the maker's utility library: string, shell, conversion, validation and info helpers.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace Utilizr
{
    public static class StringEx
    {
        public static bool IsNullOrEmpty(string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static string format(this string format, params object[] args)
        {
            return string.Format(format, args);
        }

        public static string HashSHA256(this string value)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(value ?? string.Empty))).ToLowerInvariant();
        }
    }

    public class ShellResult
    {
        public string Output { get; set; }
        public string ErrorOutput { get; set; }
        public int ExitCode { get; set; }
    }

    public static class Shell
    {
        // The arguments arrive already quoted, so they are joined into one command line.
        public static ShellResult Exec(string command, string[] args)
        {
            var info = new ProcessStartInfo(command, string.Join(" ", args ?? new string[0]))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (var process = System.Diagnostics.Process.Start(info))
            {
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return new ShellResult { Output = output, ErrorOutput = error.Result, ExitCode = process.ExitCode };
            }
        }
    }
}

namespace Utilizr.Validation
{
    public static class StringValidation
    {
        public static bool IsNotNullOrEmpty(this string value)
        {
            return !string.IsNullOrEmpty(value);
        }
    }
}

namespace Utilizr.Conversion
{
    public static class ConversionExtensions
    {
        // kind says how to read the value; Unspecified takes the value's own Kind (Unspecified counts as UTC).
        public static int ToUnixTimestamp(this DateTime value, DateTimeKind kind = DateTimeKind.Unspecified)
        {
            if (kind == DateTimeKind.Unspecified)
                kind = value.Kind;
            DateTime utc = kind == DateTimeKind.Local ? DateTime.SpecifyKind(value, DateTimeKind.Local).ToUniversalTime() : value;
            return (int)(utc - DateTime.UnixEpoch).TotalSeconds;
        }

        public static DateTime ToDateTime(this int unixTimestamp, DateTimeKind kind)
        {
            DateTime utc = DateTime.UnixEpoch.AddSeconds(unixTimestamp);
            return kind == DateTimeKind.Local ? utc.ToLocalTime() : DateTime.SpecifyKind(utc, kind);
        }

        public static System.Version ToVersion(this string value)
        {
            System.Version version;
            return System.Version.TryParse(value, out version) ? version : null;
        }

        public static string ToUnsecureString(this System.Security.SecureString value)
        {
            if (value == null)
                return null;
            IntPtr pointer = Marshal.SecureStringToGlobalAllocUnicode(value);
            try
            {
                return Marshal.PtrToStringUni(pointer);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(pointer);
            }
        }
    }
}

namespace Utilizr.Info
{
    public static class AppInfo
    {
        public static string AppName
        {
            get { return "VPNClient"; }
        }

        private static string Home
        {
            get { return Environment.GetEnvironmentVariable("HOME") ?? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile); }
        }

        private static string Created(string directory)
        {
            Directory.CreateDirectory(directory);
            return directory;
        }

        public static string DataDirectory
        {
            get { return Created(System.IO.Path.Combine(Home, "Library", "Application Support", AppName) + "/"); }
        }

        public static string LogDirectory
        {
            get { return Created(System.IO.Path.Combine(Home, "Library", "Logs", AppName) + "/"); }
        }

        public static string UpdatesDirectory
        {
            get { return Created(DataDirectory + "updates/"); }
        }

        public static string AppDirectory
        {
            get
            {
                string directory = Environment.GetEnvironmentVariable("APP_DIRECTORY");
                if (string.IsNullOrEmpty(directory))
                    directory = AppContext.BaseDirectory;
                return directory.EndsWith("/") ? directory : directory + "/";
            }
        }
    }

    public static class Platform
    {
        public static bool IsWindows
        {
            get { return OperatingSystem.IsWindows(); }
        }

        public static bool IsMac
        {
            get { return OperatingSystem.IsMacOS(); }
        }
    }
}

namespace Utilizr.FileSystem
{
    public static class FileSystem
    {
        public static void CopyDirectoryContents(string sourceDir, string destDir, bool preserveFileDates, bool recurseSubfolders)
        {
            Directory.CreateDirectory(destDir);
            foreach (string file in Directory.GetFiles(sourceDir))
            {
                string target = System.IO.Path.Combine(destDir, System.IO.Path.GetFileName(file));
                System.IO.File.Copy(file, target, true);
                if (!preserveFileDates)
                    System.IO.File.SetLastWriteTimeUtc(target, DateTime.UtcNow);
            }
            if (!recurseSubfolders)
                return;
            foreach (string directory in Directory.GetDirectories(sourceDir))
                CopyDirectoryContents(directory, System.IO.Path.Combine(destDir, System.IO.Path.GetFileName(directory)), preserveFileDates, recurseSubfolders);
        }
    }
}

namespace Utilizr.Network
{
    public static class NetUtil
    {
        // A free loopback TCP port in [min, max].
        public static int GetAvailablePort(int min, int max)
        {
            int start = new System.Random().Next(min, max + 1);
            for (int i = 0; i <= max - min; i++)
            {
                int port = min + (start - min + i) % (max - min + 1);
                try
                {
                    var listener = new TcpListener(IPAddress.Loopback, port);
                    listener.Start();
                    listener.Stop();
                    return port;
                }
                catch (SocketException)
                {
                }
            }
            throw new InvalidOperationException(string.Format("No free port between {0} and {1}", min, max));
        }
    }
}

// Namespaces the project's files import without using a type of them; each needs one public type to exist.
namespace Utilizr.Network.Dtos
{
    public static class NetworkDtosNamespace { }
}

namespace Utilizr.Security
{
    public static class SecurityNamespace { }
}

namespace Utilizr.OpenVpn
{
    public static class OpenVpnNamespace { }
}

namespace Utilizr.Rest.Security
{
    public static class RestSecurityNamespace { }
}
