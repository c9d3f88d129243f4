/*
 * Holds the values a web-based dimensioning page needs and encodes them into a UTF-8 form body for
 * posting. It also wires a Download command that fetches a results string from DownloadUri. The
 * command's availability check performs the download itself and enables the command only when the
 * text contains "ProductCode", so results are fetched again each time availability is asked.
 * Running the command downloads once more and throws if nothing came back.
 */
using Welvidor.WPFAPI.ViewModels;
using Welvidor.WPFAPI.Utils;
using System;
using System.Text;
using System.Net;

namespace BelviLix.Plugins.ViewModels
{
	/// <summary>
	/// Air handling unit specific web application view model. Used with webbrowser based GUI.
	/// </summary>
	public class WebApplicationViewModel : VMBase
	{
		private bool revit = false;
		private string applicationName = string.Empty;

		/// <summary>
		/// Default constructor.
		/// </summary>
		public WebApplicationViewModel(string applicationName, bool callerIsRevitPlugin)
		{
			this.applicationName = applicationName;
			revit = callerIsRevitPlugin;
			DownloadingResults = string.Empty;
			Download = new RelayCommand(p => RunDownload(), p => CanDownload());
		}

		#region Properties

		public string Address { get; set; }
		public string LogOutAddress { get; set; }
		public string DownloadUri { get; set; }
		public RelayCommand Download { get; set; }
		public string SessionID { get; set; }
		public string PostAction { get; set; }
		public string ProjectID { get; set; }
		public string AhuID { get; set; }
		public string AirFlowSupply_ls { get; set; }
		public string AirFlowExtract_ls { get; set; }
		public string PressureDropSupply_Pa { get; set; }
		public string PressureDropExtract_Pa { get; set; }
		public string PressureDropOutdoor_Pa { get; set; }
		public string PressureDropExhaust_Pa { get; set; }
		public string SpecialName { get; set; }
		public string SpecialValue { get; set; }
		public string DownloadingResults { get; set; }

		/// <summary>
		/// Webbrowser window title.
		/// </summary>
		public string DialogsTitle
		{
			get
			{
				// A null or empty name falls back to a default title; the installed version is
				// always appended.
				return (string.IsNullOrEmpty(applicationName) ? "BelviLix plugin" : applicationName) + " - " + InstallationInfo.GetInstance().GetApplicationVersion();
			}
		}
		#endregion

		/// <summary>
		/// Encode properties to postdata.
		/// </summary>
		/// <returns>Post data as byte data.</returns>
		public byte[] GetPostData()
		{
			string result = string.Empty;

			// Items with empty values are left out, and the rest keep this order; if only
			// PostAction "open" and SessionID "42" are set, the body is "ACT=open&SID=42" plus the
			// CID item.
			result = AddPostDataItem(result, "ACT", PostAction);
			result = AddPostDataItem(result, "PID", ProjectID);
			result = AddPostDataItem(result, "AID", AhuID);
			result = AddPostDataItem(result, "AFS", AirFlowSupply_ls);
			result = AddPostDataItem(result, "AFE", AirFlowExtract_ls);
			result = AddPostDataItem(result, "DPS", PressureDropSupply_Pa);
			result = AddPostDataItem(result, "DPE", PressureDropExtract_Pa);
			result = AddPostDataItem(result, "DPO", PressureDropOutdoor_Pa);
			result = AddPostDataItem(result, "DPX", PressureDropExhaust_Pa);
			result = AddPostDataItem(result, "SID", SessionID);
			// CID is always present, because the platform name followed directly by the version is
			// never empty.
			result = AddPostDataItem(result, "CID", (revit ? "Revit" : "AutoCAD") + InstallationInfo.GetInstance().GetApplicationVersion());
			// The extra pair is added only when it has a name, and it is still dropped if its
			// value is empty.
			if (!string.IsNullOrEmpty(SpecialName))
			{
				result = AddPostDataItem(result, SpecialName, SpecialValue);
			}
			return Encoding.UTF8.GetBytes(result);
		}

		private string AddPostDataItem(string result, string command, string item)
		{
			if (string.IsNullOrEmpty(item))
			{
				return result;
			}
			// The ampersand goes only between items, so the body never starts with one.
			return result + (result.Length > 0 ? "&" : string.Empty) + command + "=" + item;
		}

		#region Private functions

		private void RunDownload()
		{
			DownloadFile();
			// DownloadFile empties the results after a failed request. When DownloadUri is empty,
			// though, it returns early and the results of the previous call stay in place.
			if (string.IsNullOrEmpty(DownloadingResults))
			{
				throw new Exception("Failed to start the data transmission from web application. Operation can’t be started before last step of dimensioning is finished.");
			}
		}

		private bool CanDownload()
		{
			try
			{
				// Any exception, including the one for an empty download, only disables the
				// command.
				RunDownload();
				// If the results hold a product then [OK] button will be enabled
				return DownloadingResults.Contains("ProductCode");
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Download string from XML file from web server.
		/// </summary>
		private void DownloadFile()
		{
			if (string.IsNullOrEmpty(DownloadUri))
			{
				return;
			}
			using (WebClient wc = new WebClient())
			{
				try
				{
					wc.Encoding = Encoding.UTF8;
					// A failed request does not throw; it leaves the results empty, and
					// RunDownload turns that into its own exception.
					DownloadingResults = wc.DownloadString(new Uri(DownloadUri));
				}
				catch (Exception)
				{
					DownloadingResults = string.Empty;
				}
			}
		}
		#endregion
	}
}
