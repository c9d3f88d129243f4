// Stand-in for Autodesk Revit's API (RevitAPIUI): the user's documents and selection, the ribbon and external
// commands. Selection returns what a caller queued as "picked"; the ribbon records its panels and buttons. Button
// images are held as objects so that the ribbon loads where WPF is missing (Mono).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI.Selection;

namespace Autodesk.Revit.DB
{
    public class View : Element
    {
        protected View(Document document, ViewType viewType, Level level) : base(document, BuiltInCategory.INVALID)
        {
            ViewType = viewType;
            GenLevel = level;
        }

        public ViewType ViewType { get; }
        public Level GenLevel { get; }
    }

    public class ViewPlan : View
    {
        private ViewPlan(Document document, Level level) : base(document, ViewType.FloorPlan, level) { }

        public static ViewPlan Create(Document document, ElementId viewFamilyTypeId, ElementId levelId)
        {
            document.CheckModifiable();
            // The view family type id is ignored, unlike Revit, which gives the new plan that
            // type; the level id is cast straight to Level.
            return new ViewPlan(document, (Level)document.GetElement(levelId));
        }
    }

    public class ElementSet
    {
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode
    {
        Manual
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        /// <summary>
        /// The mode is dropped, unlike Revit's attribute, which keeps it in its Mode property.
        /// </summary>
        public TransactionAttribute(TransactionMode mode) { }
    }
}

namespace Autodesk.Revit.UI
{
    public enum Result
    {
        Failed = -1,
        Succeeded = 0,
        Cancelled = 1
    }

    public enum Tab
    {
        AddIns
    }

    public enum TaskDialogResult
    {
        Close
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    /// <summary> The stand-in has no dialogs: the message is written to the console. </summary>
    public static class TaskDialog
    {
        public static TaskDialogResult Show(string title, string mainInstruction)
        {
            Console.WriteLine(title + ": " + mainInstruction);
            // Every call returns Close, where Revit returns the button the user pressed to close
            // the dialog.
            return TaskDialogResult.Close;
        }
    }

    public class UIApplication
    {
        public UIApplication(Autodesk.Revit.ApplicationServices.Application application) { Application = application; }

        public Autodesk.Revit.ApplicationServices.Application Application { get; }

        /// <summary> The document the user works on; the host sets it. </summary>
        public UIDocument ActiveUIDocument { get; set; }
    }

    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application) { Application = application; }

        public UIApplication Application { get; }
    }

    public class UIDocument
    {
        public UIDocument(Document document)
        {
            Document = document;
            Selection = new Selection.Selection();
        }

        public Document Document { get; }
        public View ActiveView { get; set; }
        public Selection.Selection Selection { get; }

        /// <summary> The user places instances of the symbol at the points queued on the selection, then presses Esc. </summary>
        public void PromptForFamilyInstancePlacement(FamilySymbol familySymbol)
        {
            foreach (XYZ point in Selection.TakePoints())
            {
                using (Transaction transaction = new Transaction(Document, "Place instance"))
                {
                    transaction.Start();
                    Document.Create.NewFamilyInstance(point, familySymbol, ActiveView?.GenLevel, StructuralType.NonStructural);
                    transaction.Commit();
                }
            }
            throw new Autodesk.Revit.Exceptions.OperationCanceledException("The user ended the placement.");
        }
    }

    /// <summary> Revit's session at start-up: it records the ribbon panels the plug-ins add. </summary>
    public class UIControlledApplication
    {
        private readonly List<RibbonPanel> panels = new List<RibbonPanel>();

        public RibbonPanel CreateRibbonPanel(Tab tab, string panelName)
        {
            if (panels.Exists(p => p.Name == panelName))
                throw new Autodesk.Revit.Exceptions.ArgumentException("A panel named " + panelName + " exists already.");
            RibbonPanel panel = new RibbonPanel(panelName);
            panels.Add(panel);
            return panel;
        }

        /// <summary>
        /// The tab is ignored here and in CreateRibbonPanel, so every panel is returned, unlike
        /// Revit, which returns the panels of the given tab.
        /// </summary>
        public List<RibbonPanel> GetRibbonPanels(Tab tab) => panels.ToList();
    }

    public class RibbonPanel
    {
        private readonly List<RibbonItem> items = new List<RibbonItem>();

        internal RibbonPanel(string name) { Name = name; }

        public string Name { get; }

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            // Only push button data is accepted: any other item data fails this cast with
            // InvalidCastException, unlike Revit, which also adds other ribbon items from their
            // data.
            PushButton button = new PushButton((PushButtonData)itemData);
            items.Add(button);
            return button;
        }

        public IList<RibbonItem> GetItems() => items.ToList();
    }

    public abstract class RibbonItemData
    {
        protected RibbonItemData(string name) { Name = name; }

        public string Name { get; }
        public string ToolTip { get; set; }
        public string LongDescription { get; set; }
        private object toolTipImage;
        public ImageSource ToolTipImage { get => (ImageSource)toolTipImage; set => toolTipImage = value; }
    }

    public class PushButtonData : RibbonItemData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name)
        {
            Text = text;
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string Text { get; set; }
        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
        private object image;
        public ImageSource Image { get => (ImageSource)image; set => image = value; }
        private object largeImage;
        public ImageSource LargeImage { get => (ImageSource)largeImage; set => largeImage = value; }
    }

    public abstract class RibbonItem
    {
        protected RibbonItem(string name, string itemText)
        {
            Name = name;
            ItemText = itemText;
            Enabled = true;
        }

        public string Name { get; }
        public string ItemText { get; set; }
        public bool Enabled { get; set; }
        public string ToolTip { get; set; }
        public string LongDescription { get; set; }
        private object toolTipImage;
        public ImageSource ToolTipImage { get => (ImageSource)toolTipImage; set => toolTipImage = value; }
    }

    public class PushButton : RibbonItem
    {
        internal PushButton(PushButtonData data) : base(data.Name, data.Text)
        {
            ClassName = data.ClassName;
            ToolTip = data.ToolTip;
            LongDescription = data.LongDescription;
            ToolTipImage = data.ToolTipImage;
            Image = data.Image;
            LargeImage = data.LargeImage;
        }

        public string ClassName { get; }
        private object image;
        public ImageSource Image { get => (ImageSource)image; set => image = value; }
        private object largeImage;
        public ImageSource LargeImage { get => (ImageSource)largeImage; set => largeImage = value; }
    }

    public class SplitButton : RibbonItem
    {
        private readonly List<PushButton> buttons = new List<PushButton>();

        internal SplitButton(string name, string text) : base(name, text) { }

        public PushButton AddPushButton(PushButtonData buttonData)
        {
            PushButton button = new PushButton(buttonData);
            buttons.Add(button);
            return button;
        }

        public IList<PushButton> GetItems() => buttons.ToList();
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType
    {
        Element
    }

    public interface ISelectionFilter
    {
        bool AllowElement(Element elem);
        bool AllowReference(Reference reference, XYZ position);
    }

    /// <summary>
    /// The user's picks: a caller queues what the user picks next, elements or points. A pick with nothing queued
    /// is the user pressing Esc.
    /// </summary>
    public class Selection
    {
        private readonly Queue<object> picks = new Queue<object>();

        public void QueuePick(params Element[] elements) => picks.Enqueue(elements);

        public void QueuePoint(XYZ point) => picks.Enqueue(point);

        public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            if (picks.Count == 0 || !(picks.Peek() is Element[]))
                throw new Autodesk.Revit.Exceptions.OperationCanceledException("The user cancelled the selection: " + statusPrompt);
            return ((Element[])picks.Dequeue()).Where(selectionFilter.AllowElement).Select(e => new Reference(e, XYZ.Zero)).ToList();
        }

        public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            Reference reference = PickObjects(objectType, selectionFilter, statusPrompt).FirstOrDefault();
            if (reference == null)
                throw new Autodesk.Revit.Exceptions.OperationCanceledException("The user cancelled the selection: " + statusPrompt);
            return reference;
        }

        internal IEnumerable<XYZ> TakePoints()
        {
            while (picks.Count > 0 && picks.Peek() is XYZ)
                yield return (XYZ)picks.Dequeue();
        }
    }
}
