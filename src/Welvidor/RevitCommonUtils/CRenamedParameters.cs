/*
 * Translates parameter names between the Qmodel side and the family side, with some translations
 * tied to a part class id. CRenamedParameterCollector builds a fixed list of CRenamedParameter
 * entries in its constructor. Its two lookup methods scan that list in insertion order and return
 * the first entry whose name matches and whose part class id equals the one given or is -1. A name
 * with no matching entry comes back unchanged, so callers can pass every name through without
 * checking first. Both classes implement IDisposable, but neither holds anything to release.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace Welvidor.RevitCommonUtils
{
    #region CRenamedParameter
    /// <summary>
    /// Immutable mapping entry: all three values are set once in the constructor and exposed
    /// through getter-only properties.
    /// </summary>
    public class CRenamedParameter :
        IDisposable
    {
        private String m_qmodelParamName;
        private String m_familyParamterName;
        /// <summary>
        /// Part class id the mapping applies to; the collector's lookups treat -1 as matching every
        /// part class id.
        /// </summary>
        private int m_qpdPartClassId;

        #region Public Class Methods
        public CRenamedParameter(
            String qmodelParamNameIn,
            String familyParamterNameIn,
            int pcId)
        {
            m_qmodelParamName = qmodelParamNameIn;
            m_familyParamterName = familyParamterNameIn;
            m_qpdPartClassId = pcId;
        }

        #region IDisposable Implementation
        /// <summary>
        /// Empty, so Dispose has no effect beyond the finalization call; a subclass can override
        /// this to release its own state.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #endregion

        #region Public Properties
        public String qmodelParamName
        {
            get { return m_qmodelParamName; }
        }

        public String familyParamterName
        {
            get { return m_familyParamterName; }
        }

        public int qpdPartClassId
        {
            get { return m_qpdPartClassId; }
        }
        #endregion
    }
    #endregion

    /// <summary>
    /// Holds the name mappings and answers lookups in either direction; each instance builds its
    /// own copy of the list.
    /// </summary>
    public class CRenamedParameterCollector :
        IDisposable
    {
        #region Private fields
        /// <summary>
        /// Scanned front to back by both lookups, so when two entries could match, the one added
        /// earlier wins.
        /// </summary>
        private List<CRenamedParameter> m_renamedParameterNames;
        #endregion

        #region Public Class Methods
        public CRenamedParameterCollector()
        {
            // Entries come in two kinds: pairs repeated once per part class id, which match only
            // that id, and -1 entries further down, which match any id.
            m_renamedParameterNames = new List<CRenamedParameter>();

            //Add the Qmodel Parameter->Family Parameter name to lookup for the application of parameters.
            //Qmodel Collar_Length maps to CL. 
            m_renamedParameterNames.Add(
                new CRenamedParameter("CL", "Collar_Length", 201)
                );

            //Qmodel Collar_Length maps to CL. 
            m_renamedParameterNames.Add(
                new CRenamedParameter("CL", "Collar_Length", 202)
                );

            //Qmodel Collar_Length maps to CL. 
            m_renamedParameterNames.Add(
                new CRenamedParameter("CL", "Collar_Length", 207)
                );

            //Qmodel Collar_Length maps to CL. 
            m_renamedParameterNames.Add(
                new CRenamedParameter("CL", "Collar_Length", 208)
                );
            
            //Qmodel Diffuser_Rotation maps to CA. 
            m_renamedParameterNames.Add(
                new CRenamedParameter("CA", "Diffuser_Rotation", 201)
                );

            //Qmodel Diffuser_Rotation maps to CA. 
            m_renamedParameterNames.Add(
                new CRenamedParameter("CA", "Diffuser_Rotation", 202)
                );

            //Qmodel Diffuser_Rotation maps to CA. 
            m_renamedParameterNames.Add(
                new CRenamedParameter("CA", "Diffuser_Rotation", 207)
                );

            //Qmodel Diffuser_Rotation maps to CA. 
            m_renamedParameterNames.Add(
                new CRenamedParameter("CA", "Diffuser_Rotation", 208)
                );

            //Qmodel Collar_Length maps to CL. 
            m_renamedParameterNames.Add(
                new CRenamedParameter("CL", "Collar_Length", 351)
                );

            //Qmodel Collar_Length maps to CL. 
            m_renamedParameterNames.Add(
                new CRenamedParameter("CL", "Collar_Length", 353)
                );

            //Qmodel Grille_Rotation maps to CA. 
            m_renamedParameterNames.Add(
                new CRenamedParameter("CA", "Grille_Rotation", 351)
                );

            //Qmodel Grille_Rotation maps to CA. 
            m_renamedParameterNames.Add(
                new CRenamedParameter("CA", "Grille_Rotation", 353)
                );

            // From here every entry uses -1, so these clearance and maintenance zone names
            // translate the same way whatever part class id is passed; none of their names occur
            // in the earlier id-specific entries, so their position in the list does not change
            // their results.
            m_renamedParameterNames.Add(
                new CRenamedParameter("CZONC", "Clearance Zone Circular Radius", -1)
                );

            m_renamedParameterNames.Add(
                new CRenamedParameter("CZONF", "Clearance Zone Front Depth", -1)
                );

            m_renamedParameterNames.Add(
                new CRenamedParameter("CZONB", "Clearance Zone Back Depth", -1)
                );

            m_renamedParameterNames.Add(
                new CRenamedParameter("CZONL", "Clearance Zone Left Depth", -1)
                );

            m_renamedParameterNames.Add(
                new CRenamedParameter("CZONR", "Clearance Zone Right Depth", -1)
                );

            m_renamedParameterNames.Add(
                new CRenamedParameter("CZONH", "Clearance Zone Height Depth", -1)
                );

            m_renamedParameterNames.Add(
                new CRenamedParameter("CZONU", "Clearance Zone Under Depth", -1)
                );

            m_renamedParameterNames.Add(
                new CRenamedParameter("CZON1", "Clearance Zone Visibility", -1)
                );

            m_renamedParameterNames.Add(
                new CRenamedParameter("MZONF", "Maintenance Zone Front Depth", -1)
                );

            m_renamedParameterNames.Add(
                new CRenamedParameter("MZONB", "Maintenance Zone Back Depth", -1)
                );

            m_renamedParameterNames.Add(
                new CRenamedParameter("MZONL", "Maintenance Zone Left Depth", -1)
                );

            m_renamedParameterNames.Add(
                new CRenamedParameter("MZONR", "Maintenance Zone Right Depth", -1)
                );

            m_renamedParameterNames.Add(
                new CRenamedParameter("MZONO", "Maintenance Zone Over Depth", -1)
                );

            m_renamedParameterNames.Add(
                new CRenamedParameter("MZONU", "Maintenance Zone Under Depth", -1)
                );

            m_renamedParameterNames.Add(
                new CRenamedParameter("MZON1", "Maintenance Zone Front Visibility", -1)
                );

            m_renamedParameterNames.Add(
                new CRenamedParameter("MZON2", "Maintenance Zone Back Visibility", -1)
                );

            m_renamedParameterNames.Add(
                new CRenamedParameter("MZON3", "Maintenance Zone Left Visibility", -1)
                );

            m_renamedParameterNames.Add(
                new CRenamedParameter("MZON4", "Maintenance Zone Right Visibility", -1)
                );

            m_renamedParameterNames.Add(
                new CRenamedParameter("MZON5", "Maintenance Zone Top Visibility", -1)
                );

            m_renamedParameterNames.Add(
                new CRenamedParameter("MZON6", "Maintenance Zone Bottom Visibility", -1)
                );
        }
        #endregion

        /// <summary>
        /// Maps a family parameter name to its Qmodel name for part class pcId, using string == so
        /// matching is ordinal and case-sensitive. For example, ("Collar_Length", 207) hits the
        /// third entry and returns "CL"; ("Collar_Length", 300) matches nothing and returns
        /// "Collar_Length"; ("Clearance Zone Front Depth", 0) hits a -1 entry and returns "CZONF".
        /// </summary>
        public String getQmodelParameterName(String familyParameterName, int pcId)
        {
            foreach (CRenamedParameter renamedParam in m_renamedParameterNames)
            {
                if (((renamedParam.familyParamterName == familyParameterName) &&
                     (renamedParam.qpdPartClassId == pcId)) ||
                     ((renamedParam.familyParamterName == familyParameterName) &&
                     (renamedParam.qpdPartClassId == -1)))
                {
                    return renamedParam.qmodelParamName;
                }
            }
            // No match: the input name is returned as is, which also covers null, since no entry
            // has a null name.
            return familyParameterName;
        }

        /// <summary>
        /// Reverse lookup from a Qmodel name, where one short name can map to different family
        /// names by part class: ("CA", 202) returns "Diffuser_Rotation", while ("CA", 353) skips
        /// the four Diffuser_Rotation entries because their ids differ and returns
        /// "Grille_Rotation"; ("CA", 5) matches nothing and returns "CA".
        /// </summary>
        public String getFamilyParameterName(String qmodelParameterName, int pcId)
        {
            foreach (CRenamedParameter renamedParam in m_renamedParameterNames)
            {
                if (((renamedParam.qmodelParamName == qmodelParameterName) &&
                     (renamedParam.qpdPartClassId == pcId)) ||
                     ((renamedParam.qmodelParamName == qmodelParameterName) &&
                     (renamedParam.qpdPartClassId == -1)))
                {
                    return renamedParam.familyParamterName;
                }
            }
            // Unmatched names pass through unchanged, as in getQmodelParameterName.
            return qmodelParameterName;
        }


        #region IDisposable Implementation
        /// <summary>
        /// Empty; the list holds only strings and ints, so there is nothing to release.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
