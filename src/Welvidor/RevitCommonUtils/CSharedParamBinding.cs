using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    public partial class CSharedParamDef
    {
        // Begin properties
        public List<BuiltInCategory> validProjectCategories
        {
            get
            {
                // Created on first read, so the getter never returns null even after the setter
                // was given null.
                if (m_validProjectCategories == null)
                {
                    m_validProjectCategories = new List<BuiltInCategory>();
                }

                return m_validProjectCategories;
            }
            set { m_validProjectCategories = value; }
        }
        // End properties

        /// <summary>
        /// Bind a single shared param to a category: a new binding, or the category added to the existing one
        /// </summary>
        /// <param name="document">The Revit project instance</param>
        /// <param name="builtInCategory">The category to bind the parameter to</param>
        /// <returns></returns>
        public Boolean bindToCategory(Document document, BuiltInCategory builtInCategory)
        {
            Category category = Category.GetCategory(document, builtInCategory);
            // GetCategory gives null when the category does not exist in the document; nothing is
            // bound then.
            if (category == null)
            {
                return false;
            }

            // The binding map is keyed by definition: a bound definition has its category set
            // extended, otherwise a new binding is made.
            if (document.ParameterBindings.Contains(externalDefinition))
            {
                return addToExistingBinding(document, category);
            }

            return createNewBinding(document, category);
        }
    }
}
