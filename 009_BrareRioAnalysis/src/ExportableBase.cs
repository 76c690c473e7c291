/*
 * Provides two abstract bases for objects that write themselves to a text stream.
 * ExportableBase.print sets a printing flag and runs the subclass's subPrint. It raises the static
 * ItemExported event when subPrint returns and clears the flag in every case. Unexpected
 * exceptions are logged and rethrown as ExportableException carrying the element id, while an
 * ExportableException passes through unchanged. printChild composes a child's transform with this
 * one for the length of the child's print and then restores it. ExportableBase2 instead wraps the
 * stream in a DatStreamWriter, builds an export manager for the active Revit document, exports
 * itself, and relays that manager's ItemExported events through its own static event.
 */
using Autodesk.Revit.DB;
using System;
using System.Text;
using System.IO;

namespace BrareRio.Analysis
{
    public abstract class ExportableBase : IExportable
    {
        private Transform m_transform = Transform.Identity;
        /// <summary>
        /// True only while print is running subPrint; getConverter asserts on it, so converters are
        /// meant to be requested from inside a print.
        /// </summary>
        private bool isPrinting;

        protected ExportableBase() { }

		public void print(StreamWriter sr, System.Globalization.NumberFormatInfo nfi)
        {
			try
			{
                isPrinting = true;
                subPrint(sr, nfi);
                // Raised only after subPrint returns without throwing; the event is static, so
                // every ExportableBase instance reports through the same subscribers.
                ItemExported?.Invoke(this);
			}
            catch (ExportableException)
            {
                // An ExportableException already names its element, so it is rethrown as is rather
                // than wrapped again below.
                throw;
            }
			catch (Exception ex)
			{
                Debug.rvt_assert(false);
                Application.Instance.logError("Unhandled Exportable Exception.", ex);
                // Falls back to the invalid id when the subclass has no element, so the wrapped
                // exception never carries a null id.
                var id = Element?.Id ?? ElementId.InvalidElementId;
                throw new ExportableException(ex.Message, id);
			}
			finally
			{
				// Cleared even when subPrint throws, so a failed print does not leave the flag set
				// for later getConverter calls.
				isPrinting = false;
			}
        }


		protected abstract void subPrint(StreamWriter sr, System.Globalization.NumberFormatInfo nfi);

        public abstract Element Element { get; }

        public ElementIdentifier ElementIdentifier { get; set; }

        public delegate void ExportHandler(IExportable exportable);
		public static event ExportHandler ItemExported;

		public Transform Transform
        {
			get { return m_transform; }
			// Stores a copy of the assigned transform, so later changes to the caller's object do
			// not alter this exportable.
			set { m_transform = new Transform(value); }
        }

        public bool ExportToSlabSystem { get; set; }

        public DB.ISystemConverter getConverter()
        {
            Debug.rvt_assert(isPrinting);

            var converter = Export.ExportManager.SystemConverter;
            // Combines the export manager's static system converter with this exportable's
            // transform, which printChild may have temporarily composed with a parent's.
            return DB.SystemConverter.create(converter, Transform);
        }

        protected void printChild(IExportable child, StreamWriter sr, System.Globalization.NumberFormatInfo nfi)
        {
            Debug.rvt_assert(child != null);
            if (child == null)
                return;

            // Keeps a copy of the child's own transform so it can be restored after printing.
            var childTr = new Transform(child.Transform);
            // Parent times child: the child's coordinates are mapped first by its own transform
            // and then by this one. With this transform at identity, the child prints with its own
            // transform unchanged.
            var newTr = Transform.Multiply(childTr);
            child.Transform = newTr;

            try
            {
                child.print(sr, nfi);
            }
            finally
            {
                // Restored even when the child throws, so printing the same child again does not
                // apply the parent transform twice.
                child.Transform = childTr;
            }
        }



        /// <summary>
        /// Removes every double quote and keeps all other characters; for example Beam "A" becomes
        /// Beam A, and a null name yields an empty string.
        /// </summary>
        public static String makeStringDatCompatible(String name)
        {
            return new StringBuilder(name)
                .Replace("\"", "")
                .ToString();
        }
	}


    public abstract class ExportableBase2 : IExportable
    {
        public void print(StreamWriter sr, System.Globalization.NumberFormatInfo nfi)
        {
            try
            {
                using (var datWriter = new Export.DatStreamWriter(sr, nfi, true))
                {
                    var factory = new Export.DatExporterFactory(Application.Instance.RevitDocument, datWriter);
                    var manager = new Export.ExportManager(factory);

                    // The forwarder is attached for this print call only and removed afterwards.
                    Export.ExportManager.ItemExported += forwardItemExported;
                    try
                    {
                        // The manager drives the export of this object through the factory's
                        // exporters, in place of the subPrint override used by ExportableBase.
                        manager.export(this);
                    }
                    finally
                    {
                        Export.ExportManager.ItemExported -= forwardItemExported;
                    }
                }
            }
            catch (ExportableException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Debug.rvt_assert(false);
                Application.Instance.logError("Unhandled Exportable Exception.", ex);
                // Element?.Id may be null here; the ExportableException constructor replaces null
                // with the invalid id.
                throw new ExportableException(ex.Message, Element?.Id);
            }
        }

        /// <summary>
        /// Re-raises events from the export manager on this class's static ItemExported, so its
        /// subscribers see every item exported during the print.
        /// </summary>
        private static void forwardItemExported(IExportable exportable)
        {
            ItemExported?.Invoke(exportable);
        }

        public DB.ISystemConverter getConverter()
        {
            // Unlike ExportableBase.getConverter, this does not check that a print is in progress.
            var converter = Export.ExportManager.SystemConverter;
            return DB.SystemConverter.create(converter, Transform);
        }

#region IExportable interface
		private Transform m_transform = Transform.Identity;

		protected ExportableBase2() { }


        public abstract Element Element { get; }


		public ElementIdentifier ElementIdentifier { get; set; }

        public delegate void ExportHandler(IExportable exportable);

        public static event ExportHandler ItemExported;

        public Transform Transform
        {
            get { return m_transform; }
            set { m_transform = new Transform(value); }
        }

        public bool ExportToSlabSystem { get; set; }

        public String Title
        {
            get;
            set;
        }
#endregion
    }
}
