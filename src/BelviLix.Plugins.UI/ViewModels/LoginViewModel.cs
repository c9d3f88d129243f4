using Welvidor.WPFAPI.ViewModels;

namespace BelviLix.Plugins.ViewModels
{
	/// <summary>
	/// Login information. Collects user infromation and also gives out title and different error messages etc.
	/// </summary>
	public class LoginViewModel : VMBase
	{
		/// <summary>
		/// Default constructor.
		/// </summary>
		public LoginViewModel()
		{
		}

		/// <summary>
		/// User name.
		/// </summary>
		public string UserName
		{
			// Plain auto-properties: their setters raise no change notification, so later
			// assignments are not pushed to a bound view by these setters.
			get;
			set;
		}

		/// <summary>
		/// User password.
		/// </summary>
		public string Password
		{
			get;
			set;
		}

		/// <summary>
		/// Window title.
		/// </summary>
		public string Title
		{
			get;
			set;
		}

		/// <summary>
		/// Information to be shown in the login window.
		/// </summary>
		public string Information
		{
			get;
			set;
		}
	}
}
