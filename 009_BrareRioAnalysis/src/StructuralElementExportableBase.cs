/*
 * Base for exportables tied to one Revit element. It caches the element's unique id and primary
 * group number, and holds six spring values and a fix string that callers set before printing.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.DB;
using BrareRio.DBUtils;


namespace BrareRio.Analysis
{
    public abstract class StructuralElementExportableBase : ExportableBase
    {
		public static Boolean AllowExcentricity = true;

		int m_grp;
		/// <summary>
		/// Six entries, indexed 0 to 5; spring and setSpring throw for any other index.
		/// </summary>
		double[] m_spring = new double[6];
		protected readonly Element m_revitElement;
		protected String m_uniqueId = "";
		String m_strFix = "";

		protected StructuralElementExportableBase(Element revitElement)
		{
			m_revitElement = revitElement;
			this.m_uniqueId = revitElement.UniqueId.ToString();
			for (int i = 0; i < 6; i++)
			{
				m_spring[i] = 0;
			}

			// The group defaults to 0 when the parameter cannot be read.
			if (!Parameters.readParameter(m_revitElement, SharedParameter.Parameter.PrimaryGroup, out m_grp))
			{
				m_grp = 0;
			}
		}

		public override Element Element
        {
            get
            {
                return m_revitElement;
            }
        }


		public double spring(int index)
		{
			return m_spring[index];
		}
		public void setSpring(int index, double spring)
		{
			m_spring[index] = spring;
		}
		public int grp() { return m_grp; }
		public String getFix()
		{
			return m_strFix;
		}
		public void setFix(String strFix1)
		{
			m_strFix = strFix1;
		}
		public String uniqueId() { return m_uniqueId; }

	}
}
