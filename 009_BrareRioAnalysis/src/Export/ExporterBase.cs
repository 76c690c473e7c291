/*
 * Base for every exporter: export reports success as a bool, and Transform starts as identity,
 * maps exportable coordinates to output coordinates and rejects null.
 */
using System;

using Autodesk.Revit.DB;

namespace BrareRio.Analysis.Export
{
	internal abstract class ExporterBase
	{
		/* -------- members -------- */
		private Transform m_transform = Transform.Identity;

		/* -------- methods -------- */
		public abstract bool export();
		
		public Transform Transform
		{
			get { return m_transform; }
			set
			{
				if (value == null) { throw new ArgumentNullException(); }

				m_transform = value;
			}
		}
	}
}
