/*
 * Downloads an update archive, unpacks it, replaces the running app bundle's Contents folder with
 * the unpacked one, then asks the helper to kill this process and start the new executable.
 * BeginUpdate and EndUpdate wrap the synchronous Update in AsyncHelper's begin/end pair.
 * PerformUpdate runs download, extract and restart strictly in that order. Any exception is logged
 * under UPDATES and rethrown. Progress goes out through UpdateStatusChanged as a fraction from 0
 * to 1: download percentages are scaled, and extraction reports fixed steps of 0, 0.3, 0.6 and
 * 0.9.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.ComponentModel;
using System.Threading;
using Utilizr;
using Utilizr.Async;
using Utilizr.Conversion;
using Utilizr.FileSystem;
using Utilizr.Info;
using Utilizr.Logging;
using VPNShared;
using VPNShared.SoftwareUpdate;
using AppKit;
using Foundation;

namespace Engine.Mac
{
    /// <summary>
    /// Effectively this class is a hack, we don't have signed certificates on our OSX version so it hits gatekeeper when trying
    /// to launch a new exe from the running process.
    /// 
    /// I think it's possible sandbox apps from the appstore wouldn't allow our program to be able to do this anyway.
    /// </summary>
    public class MacUpdateHandler : IUpdateHandler
    {
        /// <summary>
        /// Raised by OnUpdateStatusChanged with a translated message and a progress fraction;
        /// download progress and the extraction steps both come through here.
        /// </summary>
        public event EventHandler<UpdateStatusEventArgs> UpdateStatusChanged;

        /// <summary>
        /// Pair with EndUpdate, which hands the same IAsyncResult back to AsyncHelper.EndExecute.
        /// </summary>
        public IAsyncResult BeginUpdate(VersionItem newVersion, AsyncCallback callback)
        {
            return AsyncHelper.BeginExecute(() =>
            {
                Update(newVersion);
            }, callback);
        }

        public void EndUpdate(IAsyncResult result)
        {
            AsyncHelper.EndExecute(result);
        }

        public void Update(VersionItem newVersion)
        {
            PerformUpdate(newVersion);
        }

        private void PerformUpdate(VersionItem newVersion)
        {
            try
            {
                // Whatever the URL's file name, the data always lands in update.tmp in the updates
                // directory; tar is then run with -z on it, so the server has to send a gzipped
                // tarball.
                string updateFile = DownloadUpdateFile(newVersion.url);
                ExtractUpdate(updateFile);
                RestartApplication();
            }
            catch (Exception e)
            {
                Log.Exception("UPDATES", e);
                // A bare throw keeps the original stack trace, so callers see exactly where the
                // download or extraction failed; restart is never reached after a failure.
                throw;
            }
        }

        /// <summary>
        /// Builds one shell command that kills this process by id and then launches the bundle's
        /// executable with --relaunch, and hands it to the helper client instead of running it
        /// in-process.
        /// </summary>
        public void RestartApplication()
        {
            // get relative file path for new executable
            int pId = Process.GetCurrentProcess().Id;
            string exePath = AppInfo.AppDirectory;
            // Resolves from the app directory to the sibling MacOS folder, e.g.
            // /Applications/X.app/Contents/Resources becomes
            // /Applications/X.app/Contents/MacOS/<BrandName>; GetFullPath collapses the ./..
            // segments with or without a trailing slash.
            exePath = Path.GetFullPath(exePath + string.Format("./../MacOS/{0}", Loadable<Config>.Instance.BrandName));
            if (!File.Exists(exePath))
            {
                // Used when no executable named after the brand exists; this fallback path is not
                // checked.
                exePath = Path.GetFullPath(AppInfo.AppDirectory + "./../MacOS/GUI.Mac");
            }
            // The path is quoted so spaces in the bundle path survive, e.g. pid 512 gives: kill
            // 512; "/Applications/X.app/Contents/MacOS/GUI.Mac" --relaunch.
            string cmd = "kill {0}; \"{1}\" --relaunch".format(pId, exePath.TrimEnd('/'));

            Log.Info("Restarting application..");
            // A helper error is only logged; nothing is thrown back to PerformUpdate.
            VPNApp.HelperClient.RunShellWithScript(cmd, (NSError e) => {
                if (e != null)
                {
                    Log.Error("UPDATES", e.Description);
                }
            });
        }

        /// <summary>
        /// Unpacks the tarball into updates/extracted, empties the bundle's Contents folder and
        /// copies the archive's Contents folder into it.
        /// </summary>
        private void ExtractUpdate(string tarFile)
        {
            Log.Info("UPDATES", "exctracting update file {0}", tarFile);
            OnUpdateStatusChanged(GetText.L._("Extracting updates"), 0);

            // create temp folder, in the user's own updates folder
            string tempFolder = Path.Combine(AppInfo.UpdatesDirectory, "extracted");
            // Removing an earlier extraction keeps stale files from a previous update out of the
            // copy below.
            if (Directory.Exists(tempFolder))
            {
                Directory.Delete(tempFolder, true);
            }
            Directory.CreateDirectory(tempFolder);

            // unpack the tarball
            Log.Info("UPDATES", "exctracting into {0}", tempFolder);
            // -z gunzips, -x extracts, -v lists each file (logged below), -f names the archive and
            // -C sets the target folder.
            ShellResult uz = Shell.Exec("tar", new [] { "-zxvf", $"\"{tarFile}\"", "-C", $"\"{tempFolder}\"" });
            Log.Info("UPDATES", uz.Output);
            Log.Info("UPDATES", uz.ErrorOutput);
            // A non-zero tar exit stops here, before anything in the installed bundle is touched.
            if (uz.ExitCode != 0)
            {
                throw new Exception("Update failed to extract");
            }

            OnUpdateStatusChanged(GetText.L._("Extracting updates"), 0.3);

            Log.Info("UPDATES", "overwriting old app");
            // assumes executable is at /contents/macos/
            string appContentsDir = Path.GetFullPath(AppInfo.AppDirectory + "/../").TrimEnd('/');
            // Checked before the recursive delete: the parent of AppDirectory must be named
            // Contents, ignoring case, e.g. /Applications/X.app/Contents/Resources passes while a
            // folder like bin/Debug throws.
            if (Path.GetFileName(appContentsDir).ToLower() != "contents")
            {
                throw new Exception("Could not locate app contents folder");
            }

            // just overwrite everything, easier instead of try and figuring out missing files
            Directory.Delete(appContentsDir, true);
            Directory.CreateDirectory(appContentsDir);

            OnUpdateStatusChanged(GetText.L._("Extracting updates"), 0.6);

            // copy all into updates directory
            FileSystem.CopyDirectoryContents(Path.Combine(tempFolder, "Contents"), appContentsDir, preserveFileDates: false, recurseSubfolders: true);

            Log.Info("UPDATES", "done copying into {0}", appContentsDir);
            
            OnUpdateStatusChanged(GetText.L._("Extracting updates"), 0.9);
        }

        /// <summary>
        /// Turns WebClient's event-based download into a blocking call: the completion handler
        /// stores the error and sets a ManualResetEvent, and this thread waits on it before
        /// returning the file path.
        /// </summary>
        private string DownloadUpdateFile(string uri)
        {
            Log.Info("UPDATES", "downloading update file {0}", uri);
            using (WebClient client = new WebClient())
            {
                using ManualResetEvent wait = new ManualResetEvent(false);
                Exception exception = null;
                
                client.DownloadProgressChanged += (sender, args) =>
                {
                    // ProgressPercentage runs 0 to 100, so 45 is reported as 0.45.
                    OnUpdateStatusChanged(GetText.L._("Downloading updates.."), args.ProgressPercentage / 100.0);
                };
                client.DownloadFileCompleted += (sender, args) =>
                {
                    // Error is null on success; it is stored before Set so the waiting thread
                    // reads it after WaitOne returns.
                    exception = args.Error;
                    wait.Set();
                };

                string filePath = Path.Combine(AppInfo.UpdatesDirectory, "update.tmp");
                // Clears a file left by an earlier attempt before downloading again.
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                client.DownloadFileAsync(new Uri(uri), filePath);
                // Waits with no timeout until DownloadFileCompleted fires, whether the download
                // succeeded or failed.
                wait.WaitOne();
                if (exception != null)
                {
                    // Rethrowing here moves the failure from the WebClient callback onto the
                    // update thread, where PerformUpdate's catch logs it.
                    throw exception;
                }
                return filePath;
            }
        }
        
        /// <summary>
        /// With no subscribers the null-conditional call does nothing.
        /// </summary>
        protected virtual void OnUpdateStatusChanged(string message, double progress)
        {
            UpdateStatusChanged?.Invoke(this, new UpdateStatusEventArgs()
            {
                Progress = progress,
                Status = message
            });
        }
    }
}
