/*
 * Holds an integer id and a name through read-write properties; neither is validated, and name
 * stays null until set.
 */
using System;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    public class CMagiParamEnum
    {
        private int m_id;
        private String m_name;

        //Properties
        public String name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public int id
        {
            get { return m_id; }
            set { m_id = value; }
        }
    }
}
