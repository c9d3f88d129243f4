using Welvidor.WPFAPI.ViewModels;

namespace BelviLix.Plugins.ViewModels
{
    /// <summary>
    /// Project Selection AHU status information model.
    /// </summary>
    public class ProjectSelectionViewModel : VMBase
    {
        public ProjectSelectionViewModel()
        {
            // Starts as Cancel, so unless something sets another status, the result reads as a
            // cancelled selection.
            ProjectStatus = ProjectSelection.Cancel;
        }

        /// <summary>
        /// Result to be import into web browser
        /// </summary>
        public ProjectSelection ProjectStatus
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
        /// Information to be shown in the project selection window.
        /// </summary>
        public string Information
        {
            get;
            set;
        }
    }
}
