// Stand-in for Autodesk Revit's API: MEP connectors, ducts and systems. Connectors know their owner, origin,
// domain, system and what they are connected to.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;

namespace Autodesk.Revit.DB
{
    public enum Domain
    {
        DomainHvac,
        DomainPiping
    }

    public enum ConnectorType
    {
        End,
        Curve,
        Physical
    }

    public enum FlowDirectionType
    {
        Bidirectional,
        Out
    }

    public enum ConnectorProfileType
    {
        Rectangular
    }

    public enum MEPSystemClassification
    {
        SupplyHydronic = 7,
        ReturnHydronic = 8
    }

    public class Connector
    {
        private readonly List<Connector> refs = new List<Connector>();
        private readonly XYZ localOrigin;

        internal Connector(Element owner, XYZ localOrigin, Domain domain, DuctSystemType ductSystemType, PipeSystemType pipeSystemType)
        {
            Owner = owner;
            this.localOrigin = localOrigin;
            Domain = domain;
            DuctSystemType = ductSystemType;
            PipeSystemType = pipeSystemType;
        }

        public Element Owner { get; }
        public XYZ Origin => Owner is FamilyInstance instance ? instance.GetTransform().OfPoint(localOrigin) : localOrigin;
        public Domain Domain { get; }
        /// <summary>
        /// Always End here, while Revit gives each connector its own type, such as Curve or
        /// Logical.
        /// </summary>
        public ConnectorType ConnectorType => ConnectorType.End;
        public DuctSystemType DuctSystemType { get; }
        public PipeSystemType PipeSystemType { get; }
        /// <summary>
        /// Always Bidirectional here, whatever the family set; Revit reports the direction assigned
        /// to the connector, such as In or Out.
        /// </summary>
        public FlowDirectionType AssignedFlowDirection => FlowDirectionType.Bidirectional;
        public MEPSystem MEPSystem { get; internal set; }
        public bool IsConnected => refs.Count > 0;
        public ConnectorSet AllRefs => new ConnectorSet(refs);

        /// <summary> Connects the two; one without a system joins the other's. </summary>
        public void ConnectTo(Connector connector)
        {
            Owner.Document.CheckModifiable();
            refs.Add(connector);
            connector.refs.Add(this);
            MEPSystem = MEPSystem ?? connector.MEPSystem;
            connector.MEPSystem = connector.MEPSystem ?? MEPSystem;
        }

        public void DisconnectFrom(Connector connector)
        {
            Owner.Document.CheckModifiable();
            refs.Remove(connector);
            connector.refs.Remove(this);
        }

        internal void DisconnectAll()
        {
            foreach (Connector connector in refs.ToList())
                DisconnectFrom(connector);
        }
    }

    public class ConnectorSet : IEnumerable<Connector>
    {
        private readonly List<Connector> connectors;

        public ConnectorSet() : this(Enumerable.Empty<Connector>()) { }

        internal ConnectorSet(IEnumerable<Connector> connectors) { this.connectors = connectors.ToList(); }

        public bool Insert(Connector connector)
        {
            if (connectors.Contains(connector))
                return false;
            connectors.Add(connector);
            return true;
        }

        public IEnumerator<Connector> GetEnumerator() => connectors.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ConnectorManager
    {
        internal ConnectorManager(IEnumerable<Connector> connectors) { Connectors = new ConnectorSet(connectors); }

        public ConnectorSet Connectors { get; }
    }

    public class MEPModel
    {
        internal MEPModel(FamilyInstance owner, IEnumerable<ConnectorElement> connectorElements)
        {
            ConnectorManager = new ConnectorManager(connectorElements.Select(c => new Connector(owner, c.Origin, c.Domain, c.DuctSystemType, c.PipeSystemType)).ToList());
        }

        public ConnectorManager ConnectorManager { get; }
    }

    /// <summary> A connector of a family, placed at a reference plane's bubble end. </summary>
    public class ConnectorElement : Element
    {
        private ConnectorElement(Document document, Reference reference, Domain domain, DuctSystemType ductSystemType, PipeSystemType pipeSystemType)
            : base(document, BuiltInCategory.INVALID)
        {
            Origin = reference.GlobalPoint;
            Domain = domain;
            DuctSystemType = ductSystemType;
            PipeSystemType = pipeSystemType;
        }

        public XYZ Origin { get; }
        public Domain Domain { get; }
        public DuctSystemType DuctSystemType { get; }
        public PipeSystemType PipeSystemType { get; }

        /// <summary>
        /// The profile shape is ignored and the document is not checked to be a family document,
        /// while Revit keeps the shape and refuses a project document.
        /// </summary>
        public static ConnectorElement CreateDuctConnector(Document familyDocument, DuctSystemType systemType, ConnectorProfileType profileShape, Reference planarFace)
        {
            familyDocument.CheckModifiable();
            return new ConnectorElement(familyDocument, planarFace, Domain.DomainHvac, systemType, PipeSystemType.UndefinedSystemType);
        }

        public static ConnectorElement CreatePipeConnector(Document familyDocument, PipeSystemType pipeSystemType, Reference planarFace)
        {
            familyDocument.CheckModifiable();
            return new ConnectorElement(familyDocument, planarFace, Domain.DomainPiping, DuctSystemType.UndefinedSystemType, pipeSystemType);
        }
    }

    public class MEPCurve : Element
    {
        protected MEPCurve(Document document, BuiltInCategory category, XYZ start, XYZ end, Domain domain) : base(document, category)
        {
            ConnectorManager = new ConnectorManager(new[] { start, end }.Select(p => new Connector(this, p, domain, DuctSystemType.UndefinedSystemType, PipeSystemType.UndefinedSystemType)).ToList());
        }

        public ConnectorManager ConnectorManager { get; }
        public MEPSystem MEPSystem => ConnectorManager.Connectors.Select(c => c.MEPSystem).FirstOrDefault(s => s != null);
    }

    public abstract class MEPSystem : Element
    {
        protected MEPSystem(Document document, BuiltInCategory category, string name) : base(document, category)
        {
            Name = name + " " + new FilteredElementCollector(document).OfClass(GetType()).Count();
        }

        public void Add(ConnectorSet connectors)
        {
            Document.CheckModifiable();
            foreach (Connector connector in connectors)
                connector.MEPSystem = this;
        }
    }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public enum DuctSystemType
    {
        UndefinedSystemType,
        SupplyAir,
        ReturnAir,
        ExhaustAir,
        OtherAir
    }

    public class Duct : MEPCurve
    {
        private Duct(Document document, ElementId levelId, XYZ start, XYZ end) : base(document, BuiltInCategory.OST_DuctCurves, start, end, Domain.DomainHvac)
        {
            LevelId = levelId;
            AddBuiltInParameter(BuiltInParameter.RBS_DUCT_FLOW_PARAM, ParameterType.HVACAirflow);
        }

        /// <summary>
        /// The system type and duct type ids are ignored and not checked, so any id, even an
        /// invalid one, is accepted; Revit validates both and assigns the new duct to that system
        /// type.
        /// </summary>
        public static Duct Create(Document document, ElementId systemTypeId, ElementId ductTypeId, ElementId levelId, XYZ startPoint, XYZ endPoint)
        {
            document.CheckModifiable();
            return new Duct(document, levelId, startPoint, endPoint);
        }
    }

    public class MechanicalSystem : MEPSystem
    {
        internal MechanicalSystem(Document document, DuctSystemType systemType) : base(document, BuiltInCategory.OST_DuctSystem, "Mechanical " + systemType)
        {
            SystemType = systemType;
        }

        public DuctSystemType SystemType { get; }
    }
}

namespace Autodesk.Revit.DB.Plumbing
{
    public enum PipeSystemType
    {
        UndefinedSystemType = 0,
        SupplyHydronic = 7,
        ReturnHydronic = 8
    }

    public class PipingSystem : MEPSystem
    {
        private readonly PipingSystemType systemType;

        internal PipingSystem(Document document, PipeSystemType pipeSystemType) : base(document, BuiltInCategory.OST_PipingSystem, "Piping " + pipeSystemType)
        {
            systemType = new FilteredElementCollector(document).OfClass(typeof(PipingSystemType)).Cast<PipingSystemType>()
                             .FirstOrDefault(t => t.SystemClassification == (MEPSystemClassification)pipeSystemType)
                         ?? new PipingSystemType(document, (MEPSystemClassification)pipeSystemType);
        }

        public override ElementId GetTypeId() => systemType.Id;
    }

    public class PipingSystemType : ElementType
    {
        internal PipingSystemType(Document document, MEPSystemClassification classification) : base(document, BuiltInCategory.OST_PipingSystem)
        {
            SystemClassification = classification;
            Name = classification.ToString();
        }

        public MEPSystemClassification SystemClassification { get; }
    }
}
