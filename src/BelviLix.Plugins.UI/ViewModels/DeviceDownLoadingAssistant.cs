/*
 * Fetches the database files named by the devices of a project into a local folder. RunDownload
 * gathers each non-empty DatabaseFileName, prefixes it with DownloadUri, queues the URLs and
 * downloads them one after another to DownloadPath. It returns false without downloading when the
 * URI, the path or the project is missing. A failed download stops the loop with an exception that
 * names the file.
 */
using Welvidor.WPFAPI.ViewModels;
using System;
using BelviLix.Plugins.Models.Device;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.IO;

namespace BelviLix.Plugins.ViewModels
{
    /// <summary>
    /// Download Device data XML files
    /// </summary>
    public class DownLoadingAssistantForDeviceProject : VMBase
    {
        #region Properties

        /// <summary>
        /// Holds full URLs waiting to be fetched; DownloadFile drains it in order.
        /// </summary>
        ConcurrentQueue<string> downloadUrls = new ConcurrentQueue<string>();

        /// <summary>
        /// Url where file located
        /// </summary>
        public string DownloadUri { get; set; }

        /// <summary>
        /// Local path where file should be downloaded
        /// </summary>
        public string DownloadPath { get; set; }

        public DeviceProject Project { get; set; }

        public bool RunDownload()
        {
            // Every setting must be present before any network access; an empty path or URI gives
            // false.
            if (string.IsNullOrEmpty(DownloadUri) || string.IsNullOrEmpty(DownloadPath) || Project == null)
            {
                return false;
            }

            List<string> downloadables = new List<string>();
            foreach (PluginDevice project in Project.Devices)
            {
                if (!string.IsNullOrEmpty(project.DatabaseFileName))
                {
                    downloadables.Add(project.DatabaseFileName);
                }
            }

            DownloadFiles(downloadables);
            return true;
        }

        private void DownloadFiles(IEnumerable<string> urls)
        {
            foreach (var url in urls)
            {
                // URLs are built by plain concatenation, so DownloadUri must end with the
                // separator the server expects, e.g. a URI ending in "files/" plus "a.xml" gives
                // "files/a.xml".
                downloadUrls.Enqueue(DownloadUri + url);
            }
            DownloadFile();
        }

        /// <summary>
        /// Download file
        /// </summary>
        private void DownloadFile()
        {
            var fileName = string.Empty;
            while (downloadUrls.Any())
            {
                try
                {
                    using (WebClient wc = new WebClient())
                    {
                        string url;
                        if (downloadUrls.TryDequeue(out url))
                        {
                            fileName = Path.GetFileName(url);
                            // The local path is DownloadPath plus the URL's file name with no
                            // separator added, so DownloadPath must end with one; an existing file
                            // of that name is overwritten.
                            wc.DownloadFile(url, DownloadPath + fileName);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The first failure ends the loop and is rethrown with the file name and the
                    // original exception as inner exception; URLs still queued are not fetched.
                    throw new Exception("Cannot load file: " + fileName, ex);
                }
            }
        }

        #endregion
    }
}
