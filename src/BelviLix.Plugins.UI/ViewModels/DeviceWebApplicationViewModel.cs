/*
 * Backs the device web-browser dialog: it holds the device values, session and addresses that the
 * connector fills in, encodes them as an ampersand-separated query string, and fetches the XML
 * result from DownloadUri. The Download command enables itself only after a fetch returns text
 * containing "ProductCode". The title, help text and user code label are fixed or built from the
 * application name and installed version.
 */
using Welvidor.WPFAPI.ViewModels;
using Welvidor.WPFAPI.Utils;
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Net;
using System.Windows;
using System.Windows.Threading;
using System.Threading;
using System.Windows.Controls;

namespace BelviLix.Plugins.ViewModels
{
	/// <summary>
	/// Device specific web application view model. Used with webbrowser based GUI.
	/// </summary>
	public class DeviceWebApplicationViewModel : VMBase
	{
		/// <summary>
		/// Chooses the caller name sent in the CID parameter: "Revit" when true, otherwise
		/// "AutoCAD".
		/// </summary>
		private bool revit = false;
		/// <summary>
		/// Written only by DownloadFile and read through DownloadingResults.
		/// </summary>
		private string downloadingResults = string.Empty;
		private string applicationName = string.Empty;
		
		/// <summary>
		/// Default constructor.
		/// </summary>
		public DeviceWebApplicationViewModel(string applicationName, bool callerIsRevitPlugin)
		{
			this.applicationName = applicationName;
			revit = callerIsRevitPlugin;
			// The command's CanExecute performs the same download as its Execute, so the server is
			// queried each time the command's state is evaluated.
			Download = new RelayCommand(p => RunDownload(), p => CanDownload());
		}

		#region Properties

		/// <summary>
		/// Target web application address.
		/// </summary>
		public string Address
		{
			get;
			set;
		}

		/// <summary>
		 /// Target address for logout page
		/// </summary>
		public string LogOutAddress
		{
			get;
			set;
		}

		/// <summary>
		/// Target web application address for download.
		/// </summary>
		public string DownloadUri
		{
			get;
			set;
		}


		/// <summary>
		/// Command for downloading.
		/// </summary>
		public RelayCommand Download
		{
			get;
			set;
		}

		public string SessionID
		{
			get;
			set;
		}

		public string ShapeID
		{
			get;
			set;
		}

		public string Diameter_mm
		{
			get;
			set;
		}

		public string Width_mm
		{
			get;
			set;
		}

		public string Height_mm
		{
			get;
			set;
		}

		public string Sound_dB
		{
			get;
			set;
		}

		public string SpecialName
		{
			get;
			set;
		}

		public string SpecialValue
		{
			get;
			set;
		}

		public string AirFlow_ls
		{
			get;
			set;
		}

		public string DownloadingResults
		{
			get
			{
				return downloadingResults;
			}

			// The setter ignores its value; results change only through DownloadFile writing the
			// backing field.
			private set
			{
			}
		}

		/// <summary>
		/// HelpText for Webbrowser below list view (otherwise empty)
		/// </summary>
		public string HelpText
		{
			get
			{
				return "Select silencer and then click Continue to import the silencer into CAD drawing.";
			}
		}

		public Visibility UserCodeVisibility
		{
			get
			{
				return Visibility.Visible;
			}
		}

		public string UserCodeText
		{
			get
			{
				return "User code for selected device";
			}
		}
		
		public string UserCode
		{
			get;set;
		}

		/// <summary>
		/// Webbrowser window title.
		/// </summary>
		public string DialogsTitle
		{
			get
			{
				// Falls back to "BelviLix plugin" when no application name was given; the version
				// part is empty when no installation info instance exists.
				string resultApplicationName = "BelviLix plugin";
				if (!string.IsNullOrEmpty(applicationName))
				{
					resultApplicationName = applicationName;
				}

				string version = string.Empty;
				if (InstallationInfo.GetInstance() != null)
				{
					version = InstallationInfo.GetInstance().GetApplicationVersion().ToString();
				}

				return resultApplicationName  + " - " + version;
			}
		}
		#endregion

		/// <summary>
		/// Encode properties to postdata.
		/// </summary>
		/// <returns>Post data as byte data.</returns>
		public byte[] GetPostData()
		{
			// Each non-empty value adds "KEY=value" joined by "&", e.g. ShapeID "2", Diameter_mm
			// "315" and SessionID "abc" give "CON=2&DMM=315&SID=abc&CID=AutoCAD" followed by the
			// version.
			string result = string.Empty;

			result = AddPostDataItem(result, "CON", ShapeID);
			result = AddPostDataItem(result, "DMM", Diameter_mm);
			result = AddPostDataItem(result, "WMM", Width_mm);
			result = AddPostDataItem(result, "HMM", Height_mm);
			result = AddPostDataItem(result, "AF", AirFlow_ls);
			// Sound_dB is split on single spaces and mapped to up to eight band keys in order;
			// extra tokens are ignored. Every token consumes a key, even an empty one from a
			// double space, which then adds nothing: "40  52" gives LW63=40 and LW250=52, skipping
			// LW125.
			if (!string.IsNullOrEmpty(Sound_dB))
			{
				string[] configuratorSoundKeys = {"LW63", "LW125", "LW250", "LW500", "LW1K", "LW2K", "LW4K", "LW8K" };
				var sounds = Sound_dB.Split(' ');
				int counter = 0;
				foreach (var sound in sounds)
				{
					if (counter < configuratorSoundKeys.Length)
					{
						float soundValue = 0;
						int intSoundValue = 0;
						// Numeric tokens are re-emitted in invariant culture, so a dot is always
						// the decimal mark; a token that parses neither as float nor int is sent
						// as it is.
						if (float.TryParse(sound, NumberStyles.Float, CultureInfo.InvariantCulture, out soundValue))
						{
							result = AddPostDataItem(result, configuratorSoundKeys[counter++], soundValue.ToString(CultureInfo.InvariantCulture));
						}
						else if (int.TryParse(sound, out intSoundValue))
						{
							result = AddPostDataItem(result, configuratorSoundKeys[counter++], intSoundValue.ToString());
						}
						else
						{
							result = AddPostDataItem(result, configuratorSoundKeys[counter++], sound);
						}
					}
				}
			}

			result = AddPostDataItem(result, "SID", SessionID);

			string CallerName = revit ? "Revit" : "AutoCAD";
			result = AddPostDataItem(result, "CID", CallerName + InstallationInfo.GetInstance().GetApplicationVersion());
			// The optional extra pair goes last and is added only when SpecialName is set; an
			// empty SpecialValue drops it in AddPostDataItem.
			if (!string.IsNullOrEmpty(SpecialName))
			{
				result = AddPostDataItem(result, SpecialName, SpecialValue);
			}
			return Encoding.UTF8.GetBytes(result);
		}

		private string AddPostDataItem(string result, string command, string item)
		{
			// Empty or null items are skipped, so absent values never produce "KEY=" entries, and
			// "&" is only inserted once something is already present.
			if (!string.IsNullOrEmpty(item))
			{
				if (result.Length > 0)
				{
					result += "&";
				}
				result = result + command + "=" + item;
			}
			return result;
		}

		#region Private functions

		private bool RunDownload()
		{
			// Any attempt that leaves the results empty, including a failed or skipped fetch, is
			// turned into an exception with the message shown to the user.
			if (!RunDownloadWithTimeout(new ThreadStart(this.DownloadFile), TimeSpan.FromMilliseconds(20000)) || string.IsNullOrEmpty(downloadingResults))
			{
				throw new Exception("Failed to start the data transmission from web application. Operation can’t be started before last step of dimensioning is finished.");
			}
			return true;
		}

		private bool CanDownload()
		{
			// The download's exception is caught here, so a failed fetch disables the command
			// instead of propagating.
			try
			{
				RunDownload();

				if (!string.IsNullOrEmpty(DownloadingResults))
				{
					// If string is not null and contains valid functions then [OK] button will be enabled
					return DownloadingResults.Contains("ProductCode");
				}
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Download string from XML file from web server.
		/// </summary>
		private void DownloadFile()
		{
			// With no DownloadUri nothing is fetched and any earlier results stay; a failed fetch
			// clears them.
			if (!string.IsNullOrEmpty(DownloadUri))
			{
				using (WebClient wc = new WebClient())
				{
					try
					{
						wc.Encoding = System.Text.Encoding.UTF8;
						downloadingResults = wc.DownloadString(new Uri(DownloadUri));
					}
					catch (Exception)
					{
						downloadingResults = string.Empty;
						return;
					}
				}
			}
		}
		
		/// <summary>
		/// Download asynchronous with timeout
		/// </summary>
		private bool RunDownloadWithTimeout(ThreadStart threadStart, TimeSpan timeout)
		{
			// The download runs synchronously on the calling thread and the method always returns
			// true, so RunDownload's outcome depends only on whether results text was obtained.
			DownloadFile();
			return true;
		}
		#endregion
	}
}
