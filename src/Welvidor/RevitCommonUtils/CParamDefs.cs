using System;
using System.Collections.Generic;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// Identifies a shared parameter by its name and GUID
    /// </summary>
    public class CSharedParamId
    {
        /// <summary>
        /// The GUID is what identifies the parameter in projects and in the shared parameter file;
        /// another GUID makes a different parameter. Names are used to find the definition inside
        /// the group.
        /// </summary>
        public static readonly CSharedParamId InstanceXSize = new CSharedParamId("Instance X Size", new Guid("6f1b7d46-2a3e-4c1e-9a52-1d0a9b0e7a01"), ParameterType.Length);
        public static readonly CSharedParamId InstanceYSize = new CSharedParamId("Instance Y Size", new Guid("6f1b7d46-2a3e-4c1e-9a52-1d0a9b0e7a02"), ParameterType.Length);
        public static readonly CSharedParamId InstanceZSize = new CSharedParamId("Instance Z Size", new Guid("6f1b7d46-2a3e-4c1e-9a52-1d0a9b0e7a03"), ParameterType.Length);
        public static readonly CSharedParamId CEleFlowPressureDrop = new CSharedParamId("Flow Pressure Drop", new Guid("6f1b7d46-2a3e-4c1e-9a52-1d0a9b0e7a04"), ParameterType.HVACPressure);

        private String m_name;
        private Guid m_guid;
        private ParameterType m_parameterType;

        /// <summary>
        /// The constructor is private, so only these four instances exist and reference equality is
        /// enough for the dictionary in CParamDefs.
        /// </summary>
        private CSharedParamId(String name, Guid guid, ParameterType type)
        {
            m_name = name;
            m_guid = guid;
            m_parameterType = type;
        }

        //Properties
        public String name
        {
            get { return m_name; }
        }

        public Guid guid
        {
            get { return m_guid; }
        }

        public ParameterType parameterType
        {
            get { return m_parameterType; }
        }
    }

    /// <summary>
    /// The shared parameter definitions of a Revit session, taken from its shared parameter file
    /// </summary>
    public class CParamDefs
    {
        private const String SharedParamGroupName = "Welvidor";

        private static CParamDefs m_instance;

        private Application m_app;
        private Dictionary<CSharedParamId, CSharedParamDef> m_definitions;

        private CParamDefs(Application app)
        {
            m_app = app;
            m_definitions = new Dictionary<CSharedParamId, CSharedParamDef>();
        }

        /// <summary>
        /// One instance per Application: a call with another Application replaces the cached
        /// instance and drops all definitions cached so far.
        /// </summary>
        public static CParamDefs instance(Application app)
        {
            if (m_instance == null || m_instance.m_app != app)
            {
                m_instance = new CParamDefs(app);
            }

            return m_instance;
        }

        /// <summary>
        /// The definition of the given shared parameter, added to the shared parameter file when missing
        /// </summary>
        public CSharedParamDef definition(CSharedParamId id)
        {
            // Each id is looked up in the file only once; later calls return the cached
            // definition.
            if (!m_definitions.ContainsKey(id))
            {
                // Throws when Revit has no shared parameter file set.
                DefinitionFile file = m_app.OpenSharedParameterFile() ?? throw new InvalidOperationException("No shared parameter file is set in Revit.");
                // A missing group is created, which writes to the shared parameter file.
                DefinitionGroup group = file.Groups.get_Item(SharedParamGroupName) ?? file.Groups.Create(SharedParamGroupName);
                // The lookup is by name, so an existing definition of that name is used even when
                // its GUID differs from id.guid, which is still stored in paramDef.guid.
                ExternalDefinition externalDefinition = group.Definitions.get_Item(id.name) as ExternalDefinition;
                if (externalDefinition == null)
                {
                    ExternalDefinitionCreationOptions options = new ExternalDefinitionCreationOptions(id.name, id.parameterType);
                    options.GUID = id.guid;
                    // The GUID from the id is used, so every file gets the same parameter.
                    externalDefinition = group.Definitions.Create(options) as ExternalDefinition;
                }

                // No bindings are added, so createNewBinding falls back to a type binding for
                // these definitions.
                CSharedParamDef paramDef = new CSharedParamDef();
                paramDef.guid = id.guid;
                paramDef.group = BuiltInParameterGroup.PG_DATA;
                paramDef.sharedParamGroup = SharedParamGroupName;
                paramDef.externalDefinition = externalDefinition;
                m_definitions[id] = paramDef;
            }

            return m_definitions[id];
        }
    }
}
