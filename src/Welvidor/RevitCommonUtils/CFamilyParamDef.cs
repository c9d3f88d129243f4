using System;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    public class CFamilyParamDef : CParamDef
    {
        /// <summary>
        /// A null value means this parameter has no associated family parameter.
        /// </summary>
        protected CFamilyParamDef m_associatedFamilyParam;
        
        /// <summary>
        /// Fills the name, type and group fields declared in the base class. The parameter starts
        /// with no association.
        /// </summary>
        public CFamilyParamDef(String name, ParameterType t, BuiltInParameterGroup group) :
                base()  // Not expecting exception: ParamUtils.static_ctor() already called at startup
        {
            m_name = name;
            m_parameterType = t;
            m_group = group;

            m_associatedFamilyParam = null;
        }

        /// <summary>
        /// Leaves name, type and group at whatever the base constructor sets.
        /// </summary>
        public CFamilyParamDef() :
                base()  // Not expecting exception: ParamUtils.static_ctor() already called at startup
        {
            m_associatedFamilyParam = null;
        }

        // Begin properties
        public CFamilyParamDef associatedFamilyParam
        {
            get { return m_associatedFamilyParam; }
            set { m_associatedFamilyParam = value; }
        }
        // End properties
    } // End class CFamilyParamDef
}
