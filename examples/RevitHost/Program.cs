// Example of the host's part, played on the Revit API stand-in: what Revit does with the plug-in and no more.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Application = Autodesk.Revit.ApplicationServices.Application;

namespace RevitHost
{
    public static class Program
    {
        /// <summary>
        /// Reads the .addin beside the program, loads the plug-in and starts it, prints its ribbon panel, runs the command
        /// whose button text is given on the command line over an empty project document, then shuts the plug-in down.
        /// </summary>
        public static int Main(string[] args)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            XElement addIn = XDocument.Load(Directory.GetFiles(folder, "*.addin").Single()).Root.Element("AddIn");
            Assembly assembly = Assembly.LoadFrom(Path.Combine(folder, addIn.Element("Assembly").Value));
            Console.WriteLine("Loading " + addIn.Element("Name").Value + ": " + addIn.Element("FullClassName").Value);
            UIControlledApplication session = new UIControlledApplication();
            try
            {
                IExternalApplication plugin = (IExternalApplication)Activator.CreateInstance(assembly.GetType(addIn.Element("FullClassName").Value));
                Console.WriteLine("OnStartup: " + plugin.OnStartup(session));
                foreach (RibbonPanel panel in session.GetRibbonPanels(Tab.AddIns))
                {
                    Console.WriteLine("Panel " + panel.Name);
                    foreach (PushButton button in panel.GetItems().OfType<PushButton>())
                        Console.WriteLine("  " + button.ItemText + " -> " + button.ClassName);
                }

                PushButton command = session.GetRibbonPanels(Tab.AddIns).SelectMany(p => p.GetItems()).OfType<PushButton>().FirstOrDefault(b => args.Length > 0 && b.ItemText == args[0]);
                if (command != null)
                {
                    Console.WriteLine(command.ItemText + ": " + RunCommand((IExternalCommand)Activator.CreateInstance(assembly.GetType(command.ClassName))));
                }

                Console.WriteLine("OnShutdown: " + plugin.OnShutdown(session));
                return 0;
            }
            catch (Exception ex) when (ex is TypeLoadException || ex is FileNotFoundException || ex is MissingMethodException)
            {
                // Under Mono the run stops at the first WPF type: WPF is not in Mono.
                Console.WriteLine("Stopped: " + ex.Message);
                return 1;
            }
        }

        private static string RunCommand(IExternalCommand command)
        {
            Application revit = new Application("2020");
            Document document = revit.NewProjectDocument(string.Empty);
            UIDocument uiDocument = new UIDocument(document);
            using (Transaction transaction = new Transaction(document, "Level and plan"))
            {
                transaction.Start();
                uiDocument.ActiveView = ViewPlan.Create(document, ElementId.InvalidElementId, Level.Create(document, 0).Id);
                transaction.Commit();
            }

            string message = string.Empty;
            Result result = command.Execute(new ExternalCommandData(new UIApplication(revit) { ActiveUIDocument = uiDocument }), ref message, new ElementSet());
            return result + (string.IsNullOrEmpty(message) ? string.Empty : " (" + message + ")");
        }
    }
}
