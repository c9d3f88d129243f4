/*
 * Plain holder pairing a parameter name with its parameterType through read-write properties;
 * nothing is checked, and name is null until set.
 */
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    public class CAssociatedParam
    {
        private parameterType m_type;
        private string m_name;
        
        //Properties
        public string name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public parameterType type
        {
            get { return m_type; }
            set { m_type = value; }
        }
    }
}
