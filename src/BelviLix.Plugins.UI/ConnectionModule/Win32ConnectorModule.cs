using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.AHU;
using BelviLix.Plugins.ViewModels;
using Microsoft.Win32;
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;

namespace BelviLix.Plugins.ConnectionModule
{
	/// <summary>
	/// Specific win32 connector module for handling win32 externsions. E.g. command line parameters.
	/// </summary>
	public abstract class Win32ConnectorModule
	{
        private List<Type> knownTypes;
        private string dimensioningProgramName = string.Empty;

		/// <summary>
		/// Default constructor for connector module.
		/// </summary>
		/// <param name="knownTypes">Collection of data types used.</param>
		public Win32ConnectorModule(string dimensioningProgramName, List<Type> knownTypes)
		{
            this.dimensioningProgramName = dimensioningProgramName;
			this.knownTypes = knownTypes;
		}

		/// <summary>
		/// Open win32 exe application. Starts given program and reads its answer from an XML file.
		/// </summary>
		/// <param name="projectIn">Project that is to be sent to Web Application.</param>
		/// <param name="customerData">Customer data which parametrizes application startup.</param>
		/// <param name="mode">Connection mode that guides application startup.</param>
		/// <param name="retVal">This return value holds information if web application startup was successful or not.</param>
		/// <param name="exeName">Executable file name with path.</param>
		/// <returns>Returns modified project.</returns>
		public virtual AhuProject OpenDimensioningSoftware(AhuProject projectIn, CustomerData customerData, ConnectionMode mode, out bool? retVal, string exeName)
		{
			// Set before any early return, so callers see false when the executable is missing and
			// null is returned.
			retVal = false;
			if (!File.Exists(exeName))
			{
				MessageBox.Show("Cannot find " + dimensioningProgramName + ". Make sure newest version of " + dimensioningProgramName + " is installed.", customerData.GetApplicationNameVersion());
				return null;
			}
			// A new GUID per call gives each run its own exchange file, so a file left by an
			// earlier run is not read back.
			string _xmlFileName = Utils.GetApplicationTempPath(customerData.ApplicationName) + Guid.NewGuid().ToString() + ".xml";
			string argumentsForDimensioningProgram = GetArgumentsForDimensioningProgram(projectIn, mode, _xmlFileName);
			
			Win32Application app = new Win32Application(exeName);
			int retValInt = app.Run(argumentsForDimensioningProgram);
			// True only for exit code zero; the XML file is still converted whatever the exit
			// code.
			retVal = (retValInt == 0);
			AhuProject project = AhuProject.ConvertXmlToProject(_xmlFileName, projectIn, knownTypes, customerData);
			// Conversion may yield null; then null is returned and no limits are calculated.
			if (project != null)
			{
				foreach (PluginAhu ahu in project.Ahus)
				{
					ahu.CalculateDpMinMaxLimits();
				}
			}
			return project;
		}


		/// <summary>
		/// Abstact method for getting command line parameters for dimensioning software.
		/// </summary>
		/// <param name="projectIn">existing project</param>
		/// <param name="mode">new project/update project etc</param>
		/// <param name="xmlFileName">import/export XML -file name</param>
		/// <returns>Parameters as a string</returns>
		protected abstract string GetArgumentsForDimensioningProgram(AhuProject projectIn, ConnectionMode mode, string xmlFileName);
	}
}
