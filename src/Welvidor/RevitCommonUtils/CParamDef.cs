using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    public enum ParamHandlingStatus
    {
        OK,
        ParameterNotFound,
        InvalidParameterType,
        BindingFailed
    }

    public enum parameterType
    {
        instance,
        type
    }

    /// <summary>
    /// How a parameter is bound to the elements of a category: per instance or per type.
    /// </summary>
    public class CParameterBinding
    {
        private BuiltInCategory m_category;
        private Boolean m_isInstance;

        public CParameterBinding(BuiltInCategory category, Boolean isInstance)
        {
            m_category = category;
            m_isInstance = isInstance;
        }

        //Properties
        public BuiltInCategory category
        {
            get { return m_category; }
        }

        public Boolean isInstance
        {
            get { return m_isInstance; }
        }
    }

    /// <summary>
    /// A default definition has an empty name, an Invalid parameter type, an INVALID group and no
    /// bindings.
    /// </summary>
    public class CParamDef
    {
        protected String m_name;
        protected ParameterType m_parameterType;
        protected BuiltInParameterGroup m_group;
        protected List<CParameterBinding> m_parameterBindings;

        public CParamDef()
        {
            m_name = String.Empty;
            m_parameterType = ParameterType.Invalid;
            m_group = BuiltInParameterGroup.INVALID;
            m_parameterBindings = new List<CParameterBinding>();
        }

        // Begin properties
        public virtual String name
        {
            get { return m_name; }
        }

        public BuiltInParameterGroup group
        {
            get { return m_group; }
            set { m_group = value; }
        }

        public List<CParameterBinding> parameterBindings
        {
            // The live list is returned, so bindings added through it become part of the
            // definition.
            get { return m_parameterBindings; }
        }
        // End properties

        /// <summary>
        /// The binding of the given category at the given index
        /// </summary>
        /// <param name="category">The category, BuiltInCategory.INVALID for any category</param>
        /// <param name="index">Index among the bindings of the category</param>
        /// <returns>The binding, null if there is none</returns>
        public CParameterBinding parameterBinding(BuiltInCategory category, int index)
        {
            // INVALID matches every binding, so the index then counts across all categories in
            // insertion order. With bindings [Ducts, Pipes, Ducts], (Ducts, 1) gives the third and
            // (INVALID, 1) gives Pipes.
            List<CParameterBinding> bindings = m_parameterBindings.FindAll(b => category == BuiltInCategory.INVALID || b.category == category);
            // An index out of range gives null instead of throwing.
            if (index < 0 || index >= bindings.Count)
            {
                return null;
            }

            return bindings[index];
        }
    } // End class CParamDef
}
