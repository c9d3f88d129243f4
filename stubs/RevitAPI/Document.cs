// Stand-in for Autodesk Revit's API: the document as a plain in-memory model. Elements are held by id, parameters
// hold their values in Revit's internal units, transactions must be open to change the model.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_Levels = -2000240,
        OST_MechanicalEquipment = -2001140,
        OST_DuctCurves = -2008000,
        OST_DuctAccessory = -2008016,
        OST_DuctFitting = -2008010,
        OST_FlexDuctCurves = -2008020,
        OST_DuctSystem = -2008015,
        OST_PipingSystem = -2008043
    }

    public enum BuiltInParameter
    {
        INVALID = -1,
        INSTANCE_ELEVATION_PARAM = -1001360,
        RBS_DUCT_FLOW_PARAM = -1114132
    }

    public enum BuiltInParameterGroup
    {
        INVALID = -1,
        PG_DATA = -5000100
    }

    public enum ViewType
    {
        FloorPlan,
        Elevation,
        Section,
        ProjectBrowser
    }

    public enum TransactionStatus
    {
        Started,
        Committed
    }

    public class ElementId : IEquatable<ElementId>
    {
        public static readonly ElementId InvalidElementId = new ElementId(-1);

        public ElementId(int id) { IntegerValue = id; }
        public ElementId(BuiltInCategory category) : this((int)category) { }

        public int IntegerValue { get; }

        public bool Equals(ElementId other) => !ReferenceEquals(other, null) && other.IntegerValue == IntegerValue;
        public override bool Equals(object obj) => Equals(obj as ElementId);
        public override int GetHashCode() => IntegerValue;
        public override string ToString() => IntegerValue.ToString();
        public static bool operator ==(ElementId a, ElementId b) => ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
    }

    public class Category
    {
        internal Category(BuiltInCategory category)
        {
            Id = new ElementId(category);
            // The name is the enum name without its OST_ prefix, so OST_DuctCurves gives
            // DuctCurves, while Revit gives the category's display name.
            Name = category.ToString().Replace("OST_", string.Empty);
        }

        public ElementId Id { get; }
        public string Name { get; }

        public static Category GetCategory(Document document, BuiltInCategory category)
        {
            if (!document.categories.ContainsKey(category))
                document.categories[category] = new Category(category);
            return document.categories[category];
        }
    }

    public partial class Document
    {
        private readonly Dictionary<int, Element> elements = new Dictionary<int, Element>();
        internal readonly Dictionary<BuiltInCategory, Category> categories = new Dictionary<BuiltInCategory, Category>();
        private int lastId = 100000;

        internal Document(Autodesk.Revit.ApplicationServices.Application application, bool isFamilyDocument)
        {
            Application = application;
            IsFamilyDocument = isFamilyDocument;
            ParameterBindings = new BindingMap(this);
            InitializeFamily();
        }

        public Autodesk.Revit.ApplicationServices.Application Application { get; }
        public BindingMap ParameterBindings { get; }
        public bool IsFamilyDocument { get; }
        public bool IsModifiable => OpenTransaction != null;
        internal Transaction OpenTransaction { get; set; }
        internal IEnumerable<Element> Elements => elements.Values;

        partial void InitializeFamily();

        internal void Add(Element element)
        {
            element.Id = new ElementId(++lastId);
            elements[element.Id.IntegerValue] = element;
        }

        internal void CheckModifiable()
        {
            if (!IsModifiable)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("Attempt to modify the model outside of a transaction.");
        }

        public Element GetElement(ElementId id) => id != null && elements.ContainsKey(id.IntegerValue) ? elements[id.IntegerValue] : null;

        public ICollection<ElementId> Delete(ElementId id)
        {
            CheckModifiable();
            Element element = GetElement(id);
            if (element == null)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The element does not exist in the document.");
            elements.Remove(id.IntegerValue);
            List<ElementId> deleted = new List<ElementId> { id };
            foreach (Element dependent in element.OnDeleted())
                if (elements.Remove(dependent.Id.IntegerValue))
                    deleted.Add(dependent.Id);
            return deleted;
        }
    }

    public abstract class Element
    {
        private readonly List<Parameter> parameters = new List<Parameter>();
        private string name;

        protected Element(Document document, BuiltInCategory category)
        {
            Document = document;
            // A bare GUID string here; Revit's UniqueId joins a GUID with the element's id in
            // hexadecimal.
            UniqueId = Guid.NewGuid().ToString();
            Category = category == BuiltInCategory.INVALID ? null : Category.GetCategory(document, category);
            LevelId = ElementId.InvalidElementId;
            document.Add(this);
        }

        public Document Document { get; }
        public ElementId Id { get; internal set; }
        public string UniqueId { get; }
        public Category Category { get; }
        public ElementId LevelId { get; internal set; }
        public Location Location { get; internal set; }

        public virtual string Name
        {
            get => name ?? string.Empty;
            set => name = value;
        }

        public virtual ElementId GetTypeId() => ElementId.InvalidElementId;

        /// <summary>
        /// Only built-in parameters that the stub's element classes add themselves, such as a
        /// duct's flow, are found; any other gives null, though Revit elements carry many more.
        /// </summary>
        public Parameter get_Parameter(BuiltInParameter parameterId) =>
            AllParameters().FirstOrDefault(p => (p.Definition as InternalDefinition)?.BuiltInParameter == parameterId && parameterId != BuiltInParameter.INVALID);

        public Parameter get_Parameter(Guid guid) => AllParameters().FirstOrDefault(p => p.IsShared && p.GUID == guid);

        public Parameter LookupParameter(string name) => AllParameters().FirstOrDefault(p => p.Definition.Name == name);

        /// <summary> Elements deleted with this one. </summary>
        internal virtual IEnumerable<Element> OnDeleted() => Enumerable.Empty<Element>();

        internal Parameter AddParameter(Definition definition)
        {
            Parameter parameter = new Parameter(this, definition);
            parameters.Add(parameter);
            return parameter;
        }

        internal void AddBuiltInParameter(BuiltInParameter parameterId, ParameterType type) =>
            AddParameter(new InternalDefinition(parameterId, type));

        /// <summary> Own parameters and those that project bindings give to the element's category. </summary>
        private IEnumerable<Parameter> AllParameters()
        {
            if (Category != null)
            {
                foreach (Definition definition in Document.ParameterBindings.DefinitionsBoundTo(this))
                    if (!parameters.Exists(p => p.Definition == definition))
                        AddParameter(definition);
            }
            return parameters;
        }
    }

    public class Parameter
    {

        internal Parameter(Element element, Definition definition)
        {
            Element = element;
            Definition = definition;
        }

        public Element Element { get; }
        public Definition Definition { get; }
        public StorageType StorageType => Definition.StorageType;
        public bool IsShared => Definition is ExternalDefinition;
        public Guid GUID => IsShared ? ((ExternalDefinition)Definition).GUID : throw new Autodesk.Revit.Exceptions.InvalidOperationException("The parameter is not shared.");
        /// <summary>
        /// Always false here, while Revit reports true for parameters it computes or locks.
        /// </summary>
        public bool IsReadOnly => false;

        internal object Value { get; set; }

        public double AsDouble() => Value is double d ? d : 0;
        public string AsString() => Value as string;

        /// <summary>
        /// Only double and string values can be set: the int and ElementId overloads that Revit has
        /// are absent, so Integer, YesNo and FamilyType parameters cannot be given a value.
        /// </summary>
        public bool Set(double newValue) => SetValue(StorageType.Double, newValue);
        public bool Set(string newValue) => SetValue(StorageType.String, newValue);

        private bool SetValue(StorageType type, object newValue)
        {
            Element.Document.CheckModifiable();
            if (type != StorageType)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The parameter's storage type is " + StorageType + ".");
            Value = newValue;
            return true;
        }
    }

    public abstract class Location
    {
    }

    public class ElementType : Element
    {
        protected ElementType(Document document, BuiltInCategory category) : base(document, category) { }
    }

    public class Level : Element
    {
        private Level(Document document) : base(document, BuiltInCategory.OST_Levels) { }

        /// <summary>
        /// The elevation is ignored and the level gets no elevation parameter, unlike Revit, which
        /// places the level at that height.
        /// </summary>
        public static Level Create(Document document, double elevation)
        {
            document.CheckModifiable();
            return new Level(document);
        }
    }

    public class Transaction : IDisposable
    {
        private readonly Document document;
        private FailureHandlingOptions failureHandlingOptions = new FailureHandlingOptions();

        public Transaction(Document document) : this(document, null) { }

        public Transaction(Document document, string name)
        {
            this.document = document;
            Name = name;
        }

        public string Name { get; private set; }

        public TransactionStatus Start(string name)
        {
            Name = name;
            return Start();
        }

        public TransactionStatus Start()
        {
            if (string.IsNullOrEmpty(Name))
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has no name.");
            if (document.IsModifiable)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("Starting a new transaction is not permitted while another one is open.");
            document.OpenTransaction = this;
            return TransactionStatus.Started;
        }

        public TransactionStatus Commit()
        {
            if (document.OpenTransaction != this)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has not been started.");
            // The preprocessor gets an accessor that holds no failures, whereas Revit hands it the
            // warnings and errors the transaction raised.
            failureHandlingOptions.Preprocessor?.PreprocessFailures(new FailuresAccessor());
            document.OpenTransaction = null;
            return TransactionStatus.Committed;
        }

        public FailureHandlingOptions GetFailureHandlingOptions() => failureHandlingOptions;

        public void SetFailureHandlingOptions(FailureHandlingOptions options) => failureHandlingOptions = options;

        /// <summary>
        /// Closing a transaction that is still open only releases the document and its changes
        /// stay, while Revit rolls back a transaction disposed before it is committed.
        /// </summary>
        public void Dispose()
        {
            if (document.OpenTransaction == this)
                document.OpenTransaction = null;
        }
    }

    public class FailureHandlingOptions
    {
        internal IFailuresPreprocessor Preprocessor { get; private set; }

        /// <summary>
        /// The flag is ignored.
        /// </summary>
        public FailureHandlingOptions SetClearAfterRollback(bool clearAfterRollback) => this;

        public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor preprocessor)
        {
            Preprocessor = preprocessor;
            return this;
        }
    }

    public enum FailureProcessingResult
    {
        Continue
    }

    public enum FailureSeverity
    {
        None,
        Warning
    }

    /// <summary> The stand-in's model raises no failures: the accessor holds none. </summary>
    public class FailuresAccessor
    {
        public IList<FailureMessageAccessor> GetFailureMessages() => new List<FailureMessageAccessor>();

        public void DeleteWarning(FailureMessageAccessor failure) { }
    }

    public class FailureMessageAccessor
    {
        public FailureSeverity GetSeverity() => FailureSeverity.None;
    }

    public interface IFailuresPreprocessor
    {
        FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
    }

    public abstract class ElementFilter
    {
        internal abstract bool Passes(Element element);
    }

    public class ElementClassFilter : ElementFilter
    {
        private readonly Type type;

        public ElementClassFilter(Type type) { this.type = type; }

        internal override bool Passes(Element element) => type.IsInstanceOfType(element);
    }

    public class ElementCategoryFilter : ElementFilter
    {
        private readonly BuiltInCategory category;

        public ElementCategoryFilter(BuiltInCategory category) { this.category = category; }

        internal override bool Passes(Element element) => element.Category != null && element.Category.Id.IntegerValue == (int)category;
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        private readonly Document document;
        private readonly List<ElementFilter> filters = new List<ElementFilter>();

        public FilteredElementCollector(Document document) { this.document = document; }

        public FilteredElementCollector WherePasses(ElementFilter filter)
        {
            filters.Add(filter);
            return this;
        }

        public FilteredElementCollector OfClass(Type type) => WherePasses(new ElementClassFilter(type));

        public FilteredElementCollector OfCategory(BuiltInCategory category) => WherePasses(new ElementCategoryFilter(category));

        public IList<Element> ToElements() => this.ToList();

        /// <summary>
        /// With no filter added every element is returned, whereas Revit throws when a collector
        /// with no filter is iterated.
        /// </summary>
        public IEnumerator<Element> GetEnumerator() => document.Elements.Where(e => filters.All(f => f.Passes(e))).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
