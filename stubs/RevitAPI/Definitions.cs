// Stand-in for Autodesk Revit's API: parameter definitions, the shared parameter file and project parameter bindings.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public abstract class Definition
    {
        protected Definition(string name, ParameterType parameterType)
        {
            Name = name;
            ParameterType = parameterType;
        }

        public string Name { get; }
        public ParameterType ParameterType { get; }

        internal StorageType StorageType
        {
            get
            {
                switch (ParameterType)
                {
                    case ParameterType.Text:
                    case ParameterType.URL:
                        return StorageType.String;
                    case ParameterType.Integer:
                    case ParameterType.YesNo:
                        return StorageType.Integer;
                    case ParameterType.FamilyType:
                        return StorageType.ElementId;
                    default:
                        return StorageType.Double;
                }
            }
        }
    }

    public class InternalDefinition : Definition
    {
        internal InternalDefinition(BuiltInParameter parameterId, ParameterType parameterType) : base(parameterId.ToString(), parameterType)
        {
            BuiltInParameter = parameterId;
        }

        public BuiltInParameter BuiltInParameter { get; }
    }

    public class ExternalDefinition : Definition
    {
        internal ExternalDefinition(ExternalDefinitionCreationOptions options) : base(options.Name, options.Type)
        {
            GUID = options.GUID == Guid.Empty ? Guid.NewGuid() : options.GUID;
        }

        public Guid GUID { get; }
    }

    public class ExternalDefinitionCreationOptions
    {
        public ExternalDefinitionCreationOptions(string name, ParameterType type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; }
        public ParameterType Type { get; }
        public Guid GUID { get; set; }
    }

    public class Definitions
    {
        private readonly List<Definition> definitions = new List<Definition>();

        public Definition get_Item(string name) => definitions.FirstOrDefault(d => d.Name == name);

        public Definition Create(ExternalDefinitionCreationOptions options)
        {
            if (get_Item(options.Name) != null)
                throw new Autodesk.Revit.Exceptions.ArgumentException("A definition named " + options.Name + " exists already.");
            ExternalDefinition definition = new ExternalDefinition(options);
            definitions.Add(definition);
            return definition;
        }
    }

    public class DefinitionGroup
    {
        internal DefinitionGroup(string name) { Name = name; }

        public string Name { get; }
        public Definitions Definitions { get; } = new Definitions();
    }

    public class DefinitionGroups
    {
        private readonly List<DefinitionGroup> groups = new List<DefinitionGroup>();

        public DefinitionGroup get_Item(string name) => groups.FirstOrDefault(g => g.Name == name);

        public DefinitionGroup Create(string name)
        {
            DefinitionGroup group = new DefinitionGroup(name);
            groups.Add(group);
            return group;
        }
    }

    /// <summary> The shared parameter file, held in memory. </summary>
    public class DefinitionFile
    {
        public DefinitionGroups Groups { get; } = new DefinitionGroups();
    }

    public class CategorySet
    {
        private readonly List<Category> categories = new List<Category>();

        public int Size => categories.Count;

        public bool Insert(Category category)
        {
            if (Contains(category))
                return false;
            categories.Add(category);
            return true;
        }

        public bool Contains(Category category) => categories.Exists(c => c.Id == category.Id);
    }

    public abstract class Binding
    {
    }

    public abstract class ElementBinding : Binding
    {
        protected ElementBinding(CategorySet categories) { Categories = categories; }

        public CategorySet Categories { get; set; }
    }

    public class TypeBinding : ElementBinding
    {
        internal TypeBinding(CategorySet categories) : base(categories) { }
    }

    public class InstanceBinding : ElementBinding
    {
        internal InstanceBinding(CategorySet categories) : base(categories) { }
    }

    /// <summary> Project parameters: which definitions the elements of which categories carry. </summary>
    public class BindingMap
    {
        private readonly Document document;
        private readonly Dictionary<Definition, Binding> bindings = new Dictionary<Definition, Binding>();
        private readonly Dictionary<Definition, BuiltInParameterGroup> groups = new Dictionary<Definition, BuiltInParameterGroup>();

        internal BindingMap(Document document) { this.document = document; }

        public Binding this[Definition definition] => bindings.ContainsKey(definition) ? bindings[definition] : null;

        public bool Contains(Definition definition) => bindings.ContainsKey(definition);

        public bool Insert(Definition definition, Binding binding, BuiltInParameterGroup group)
        {
            document.CheckModifiable();
            if (Contains(definition))
                return false;
            bindings[definition] = binding;
            groups[definition] = group;
            return true;
        }

        public bool ReInsert(Definition definition, Binding binding, BuiltInParameterGroup group)
        {
            document.CheckModifiable();
            if (!Contains(definition))
                return false;
            bindings[definition] = binding;
            groups[definition] = group;
            return true;
        }

        internal IEnumerable<Definition> DefinitionsBoundTo(Element element) =>
            bindings.Where(b => b.Value is ElementBinding binding && binding.Categories.Contains(element.Category)
                                && (binding is InstanceBinding) != (element is ElementType))
                    .Select(b => b.Key).ToList();
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    using Autodesk.Revit.DB;

    /// <summary> The Revit session: creates documents and holds the shared parameter file. </summary>
    public class Application
    {
        private readonly DefinitionFile sharedParameterFile = new DefinitionFile();

        public Application(string versionNumber)
        {
            VersionNumber = versionNumber;
            Create = new Autodesk.Revit.Creation.Application();
        }

        public string VersionNumber { get; }
        public Autodesk.Revit.Creation.Application Create { get; }

        public DefinitionFile OpenSharedParameterFile() => sharedParameterFile;

        /// <summary>
        /// The template name is ignored and the document starts with no elements, while Revit
        /// builds the new project from the named template file.
        /// </summary>
        public Document NewProjectDocument(string templateFileName) => new Document(this, false);

        /// <summary>
        /// The family template name is ignored too; the document is only flagged as a family
        /// document.
        /// </summary>
        public Document NewFamilyDocument(string templateFileName) => new Document(this, true);
    }
}

namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB;

    public class Application
    {
        public CategorySet NewCategorySet() => new CategorySet();

        public TypeBinding NewTypeBinding(CategorySet categories) => new TypeBinding(categories);

        public InstanceBinding NewInstanceBinding(CategorySet categories) => new InstanceBinding(categories);
    }
}
