using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using System.Globalization;


namespace Welvidor.RevitCommonUtils
{
    public partial class CSharedParamDef : CParamDef
    {
        // Added m_guid for storing GUIDs
        protected Guid m_guid;

        // Added m_isVisible
        protected Boolean m_isVisible;

        protected String m_sharedParamGroup;

        protected Boolean m_isUserModifiable;

        protected String m_toolTip;

        protected ExternalDefinition m_externalDefinition;

        // Categories that are valid in the current project
        protected List<BuiltInCategory> m_validProjectCategories;

        /// <summary>
        /// Defaults: visible, user-modifiable, empty GUID and no external definition until one is
        /// assigned.
        /// </summary>
        public CSharedParamDef()
        {
            m_guid = Guid.Empty;
            m_isVisible = true;
            m_sharedParamGroup = String.Empty;
            m_isUserModifiable = true;
            m_toolTip = String.Empty;

            m_externalDefinition = null;

            m_validProjectCategories = null;
        }

        // Begin properties
        public override String name
        {
            // The name in the shared parameter file wins once an external definition is set.
            get 
            { 
                if( m_externalDefinition != null )
                {
                    return m_externalDefinition.Name;
                }
                else
                {
                    return m_name;
                }
            }
        }

        public String originalName
        {
            get 
            {
                // Always the stored name, whatever the external definition is called.
                return m_name;
            }
        }


        public Guid guid
        {
            get { return m_guid; }
            set { m_guid = value; }
        }

        public Boolean isVisible
        {
            get { return m_isVisible; }
            set { m_isVisible = value; }
        }

        public String sharedParamGroup
        {
            get { return m_sharedParamGroup; }
            set { m_sharedParamGroup = value; }
        }

        public Boolean isUserModifiable
        {
            get { return m_isUserModifiable; }
            set { m_isUserModifiable = value; }
        }

       public String toolTip
        {
            get { return m_toolTip; }
            set { m_toolTip = value; }
        }

        public ExternalDefinition externalDefinition
        {
            get { return m_externalDefinition; }
            set { m_externalDefinition = value; }
        }
        // End properties


        /// <summary>
        /// Bind a single shared param to a set of categories
        /// </summary>
        /// <param name="document">The Revit project instance</param>
        /// <param name="builtInCategories">The collection of categories to bind the parameter to</param>
        /// <returns></returns>
        public Boolean bindToCategories(Document document, List<BuiltInCategory> builtInCategories)
        {
            // Stops at the first category that fails; categories bound before it stay bound. An
            // empty list gives true.
            foreach (BuiltInCategory cat in builtInCategories)
            {
                if (!bindToCategory(document, cat)) 
                {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Bind a single shared param to all of its valid categories
        /// </summary>
        /// <param name="document">The Revit project instance</param>
        /// <returns></returns>
        public Boolean bindToAllCategories(Document document)
        {
            // No valid categories gives true with nothing bound.
            if (this.validProjectCategories.Count > 0)
            {
                return bindToCategories(document, validProjectCategories);
            } 

            return true;
        }

        /// <summary>
        /// Sort a List object by parameter display name
        /// </summary>
        /// <param name="def1">parameter definition being compared</param>
        /// <param name="def2">parameter definition to compare against</param>
        /// <returns></returns>
        public static int sortByName(CSharedParamDef def1, CSharedParamDef def2)
        {
            // String.Compare uses the current culture, so the order can vary with the culture; a
            // null name sorts first.
            return String.Compare(def1.name, def2.name);
        }

        /// <summary>
        /// Is the given category valid for this family param definition?
        /// </summary>
        /// <param name="cat">The Revit BuiltInCateogory to compare against</param>
        /// <returns>True if this is a valid Revit BuiltInCategory for the current project instance</returns>
        public bool isValidProjectCategory(BuiltInCategory cat)
        {
            return validProjectCategories.Contains<BuiltInCategory>(cat);
        }


        /// <summary>
        /// Returns a string label for the given parameter type
        /// This function has been altered for QPD to output a value that can be used as a string ID
        /// </summary>
        /// <param name="paramType">Parameter type being examined</param>
        /// <returns>Label string</returns>
        public static string parameterTypeLabel(ParameterType paramType)
        {
            // Fixed labels for a few types, the Revit label otherwise, spaces as underscores, a
            // discipline prefix and upper case. YesNo gives "YESNO"; an HVAC type labelled "Air
            // Flow" would give "HVAC_AIR_FLOW".
            string retVal = null;
            string cat = null;

            // Save current Culture Setting
            Thread thd = Thread.CurrentThread;
            // The culture is swapped so the ToUpper below does not depend on the user's culture,
            // and put back before returning.
            CultureInfo saveCulture = thd.CurrentCulture;

            // Force Default Culture Setting
            thd.CurrentCulture = new CultureInfo("en-US");

            cat = "";

            switch(paramType)
            {
                // These types get fixed labels instead of the Revit label text.
                case ParameterType.Invalid:
                    retVal = "INVALID"; break;
                case ParameterType.YesNo:
                    retVal = "YESNO"; break;
                case ParameterType.NumberOfPoles:
                    retVal = "NOOFPOLES"; break;
                case ParameterType.FamilyType:
                    retVal = "FAMILY_TYPE"; break;
                case ParameterType.LoadClassification:
                     retVal = "LOADCLASSIFICATION"; break;
                case ParameterType.WireSize:
                    retVal = "WIRE_SIZE"; break;
                default:
                    retVal = LabelUtils.GetLabelFor(paramType);
                    break;
            }

            cat = "";
            // The prefix comes from the enum member name with an ordinal comparison, so
            // HVACPressure gives "HVAC"; every other name falls to "Common".
            if (paramType.ToString().StartsWith("HVAC", StringComparison.Ordinal))
            {
                cat = "HVAC";
            }
            else if (paramType.ToString().StartsWith("Elec", StringComparison.Ordinal))
            {
                cat = "Electrical";
            }
            else if (paramType.ToString().StartsWith("Pipe", StringComparison.Ordinal))
            {
                cat = "Piping";
            }
            else
            {
                cat = "Common";
            }

            // Strip off the embedded space for the two-part labels
            retVal = retVal.Replace(" ", "_");

            // cat is never empty here; "Common" is the only category that gets no prefix.
            if (!string.IsNullOrEmpty(cat) && !string.IsNullOrEmpty(retVal) && !cat.Contains("Common"))
            {
                retVal = cat + "_" + retVal;
            }

            retVal = retVal.ToUpper();

            // Restore the saved Culture Setting
            thd.CurrentCulture = saveCulture;

            return retVal;
        }

        // Make this method private because direct calls to bindToCategory()
        // are handled by a higher-level method that will know how to excute
        // a bind/rebind operation.  By disabling the ability to call this
        // method, we can catch errors at the higher level instead of
        // accidentally attempting to call this method in an inner loop
        // which would throw an unhandled exception at runtime.
        private Boolean createNewBinding(Document document, Category category)
        {
            CategorySet categories = null;
            CParameterBinding qmodBinding = null;

            // The new binding covers only this one category; further categories are added through
            // addToExistingBinding.
            categories = document.Application.Create.NewCategorySet();
            categories.Insert(category);

            BindingMap bindMap = document.ParameterBindings;

            // Set the default binding Type
            bool bInsTypeBind = true;

            // Look at the Qmodel definition to see if we need to force an instance binding
            qmodBinding = parameterBinding(BuiltInCategory.INVALID, 0);
            if (qmodBinding != null)
            {
                if (qmodBinding.isInstance)
                    bInsTypeBind = false;
                else
                    bInsTypeBind = true;
            }

            if (bInsTypeBind == true)
            {
                TypeBinding typeBinding = document.Application.Create.NewTypeBinding(categories);
                // bindToCategory only calls this when the map does not yet contain the definition.
                if (!bindMap.Insert(externalDefinition, typeBinding, group))
                {
                    return false;
                }
            }
            else
            {
                InstanceBinding instanceBinding = document.Application.Create.NewInstanceBinding(categories);
                if (!bindMap.Insert(externalDefinition, instanceBinding, group))
                {
                    return false;
                }
            }

            return true;
        }


        // Make this method private because direct calls to bindToCategory()
        // are handled by a higher-level method that will know how to excute
        // a bind/rebind operation.  By disabling the ability to call this
        // method, we can catch errors at the higher level instead of
        // accidentally attempting to call this method in an inner loop
        // which would throw an unhandled exception at runtime.
        private Boolean addToExistingBinding(Document document, Category category)
        {
            // InstanceBinding and TypeBinding both derive from ElementBinding, so the cast covers
            // either kind, and the existing kind is kept.
            ElementBinding existingElementBinding = (ElementBinding)document.ParameterBindings[externalDefinition];

            // A category already in the binding gives true without touching the map.
            if (!existingElementBinding.Categories.Contains(category))
            {
                // The set is changed in place, and ReInsert writes the changed binding back into
                // the document's map under the same definition.
                existingElementBinding.Categories.Insert(category);

                // If ReInsert returns false, take it is an error
                // If it were to return true, hopefully the shared parameter
                // was added to the other named category in the project.
                if (!document.ParameterBindings.ReInsert(externalDefinition, existingElementBinding, group))
                {
                    return false;
                }
            }

            return true;
        }
    } // End class CSharedParamDef
}
