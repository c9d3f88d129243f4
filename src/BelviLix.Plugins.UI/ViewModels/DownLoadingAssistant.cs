/*
 * Fetches the DXF files of an AHU project into a local folder. RunDownload collects the DXF name
 * of every AHU that has one, plus the names of that AHU's children, prefixes each with DownloadUri
 * and downloads them sequentially to DownloadPath. It returns false without downloading when the
 * URI, the path or the project is missing.
 */
using Welvidor.WPFAPI.ViewModels;
using BelviLix.Plugins.Models.AHU;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.IO;

namespace BelviLix.Plugins.ViewModels
{
	/// <summary>
	/// Download AHU data XML files
	/// </summary>
	public class DownLoadingAssistant : VMBase
	{
		#region Properties

		ConcurrentQueue<string> downloadUrls = new ConcurrentQueue<string>();

		/// <summary>
		/// Url where file located
		/// </summary>
		public string DownloadUri
		{
			get;
			set;
		}

		/// <summary>
		/// Local path where file should be downloaded
		/// </summary>
		public string DownloadPath
		{
			get;
			set;
		}
		
		public AhuProject Project
		{
			get;
			set;
		}

		public bool RunDownload()
		{
			if (string.IsNullOrEmpty(DownloadUri) || string.IsNullOrEmpty(DownloadPath) || Project == null)
			{
				return false;
			}

			List<string> downloadables = new List<string>();
			foreach (PluginAhu project in Project.Ahus)
			{
				// Children are queued only when their parent AHU has a DXF name, and their names
				// are queued without an emptiness check.
				if (!string.IsNullOrEmpty(project.DxfFileName))
				{
					downloadables.Add(project.DxfFileName);
					project.Childs.ForEach(child => {
						downloadables.Add(child.DxfFileName);
					});
				}
			}

			DownloadFiles(downloadables);
			return true;
		}

		private void DownloadFiles(IEnumerable<string> urls)
		{
			foreach (var url in urls)
			{
				downloadUrls.Enqueue(DownloadUri + url);
			}
			DownloadFile();
		}

		/// <summary>
		/// Download file
		/// </summary>
		private void DownloadFile()
		{
			// Unlike the device version, a download error propagates unwrapped and ends the loop,
			// leaving later URLs in the queue.
			while (downloadUrls.Any())
			{
				using (WebClient wc = new WebClient())
				{
					string url;
					if (downloadUrls.TryDequeue(out url))
					{
						string fileName = Path.GetFileName(url);
						wc.DownloadFile(url, DownloadPath + fileName);
					}
				}
			}
		}

		#endregion
	}
}
