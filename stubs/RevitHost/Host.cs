// Part of the CAD host stand-in (RevitHost): starts the add-ins, opens the model, lists and runs commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;

namespace RevitHost
{
    /// <summary>
    /// One host session: the add-ins of the manifests in a folder are loaded and started, the model
    /// is opened, and commands are listed or run through IExternalCommand.Execute.
    /// </summary>
    public class Host
    {
        private readonly TextWriter m_out;
        private readonly List<string> m_folders = new List<string>();
        private readonly List<KeyValuePair<AddInEntry, IExternalApplication>> m_started = new List<KeyValuePair<AddInEntry, IExternalApplication>>();

        public Host(TextWriter output)
        {
            m_out = output;
            Application = new Autodesk.Revit.ApplicationServices.Application();
            UIApplication = new UIApplication(Application);
            AppDomain.CurrentDomain.AssemblyResolve += resolve;
        }

        public Autodesk.Revit.ApplicationServices.Application Application { get; }

        public UIApplication UIApplication { get; }

        public Document Document { get; private set; }

        public List<AddInEntry> Entries { get; } = new List<AddInEntry>();

        /// <summary>Reads the manifests of the folder, loads their assemblies and starts the applications.</summary>
        public void StartAddIns(string folder)
        {
            m_folders.Add(Path.GetFullPath(folder));
            List<AddInEntry> entries = AddInManifest.ReadFolder(folder);
            Entries.AddRange(entries);
            foreach (string path in entries.Select(e => e.AssemblyPath).Distinct(StringComparer.OrdinalIgnoreCase))
            {
                try
                {
                    load(path);
                }
                catch (Exception e)
                {
                    m_out.WriteLine("Cannot load {0}: {1}", path, describe(e));
                }
            }
            foreach (AddInEntry entry in entries.Where(e => e.IsApplication))
            {
                try
                {
                    var application = (IExternalApplication)create(entry);
                    var controlled = new UIControlledApplication(UIApplication) { ActiveAddInId = new AddInId(entry.AddInId) };
                    Result result = application.OnStartup(controlled);
                    m_out.WriteLine("Started {0} ({1}): {2}", entry.FullClassName, entry.Name, result);
                    if (result == Result.Succeeded)
                        m_started.Add(new KeyValuePair<AddInEntry, IExternalApplication>(entry, application));
                }
                catch (Exception e)
                {
                    m_out.WriteLine("Cannot start {0}: {1}", entry.FullClassName, describe(e));
                }
            }
            raise("ApplicationInitialized", () => UIApplication.ControlledApplication.RaiseApplicationInitialized());
        }

        /// <summary>Opens the model file and makes it the active document, raising the document events.</summary>
        public void OpenModel(string path)
        {
            raise("DocumentOpening", () => UIApplication.ControlledApplication.RaiseDocumentOpening(new DocumentOpeningEventArgs(Path.GetFullPath(path), DocumentType.Project)));
            Document document = Application.NewProjectDocument(UnitSystem.Imperial);
            ModelFile.Read(path, document);
            Document = document;
            m_out.WriteLine("Opened {0}: {1} elements", document.Title, document.Elements.Count());
            UIApplication.ActiveUIDocument = new UIDocument(document) { Application = UIApplication };
            raise("DocumentOpened", () => UIApplication.ControlledApplication.RaiseDocumentOpened(new DocumentOpenedEventArgs(document)));
            if (document.ActiveView != null)
                raise("ViewActivated", () => UIApplication.RaiseViewActivated(new Autodesk.Revit.UI.Events.ViewActivatedEventArgs(document, null, document.ActiveView)));
            // Idling is raised once here, after the model opens, while Revit raises it again and
            // again whenever it is idle.
            raise("Idling", () => UIApplication.RaiseIdling());
        }

        /// <summary>Writes the ribbon the applications made and the commands of the manifests.</summary>
        public void List()
        {
            m_out.WriteLine("Ribbon:");
            foreach (string tab in UIApplication.RibbonTabNames)
            {
                List<RibbonPanel> panels = UIApplication.GetRibbonPanels(tab);
                if (panels.Count == 0)
                    continue;
                m_out.WriteLine("  Tab {0}", tab);
                foreach (RibbonPanel panel in panels)
                {
                    m_out.WriteLine("    Panel {0}", panel.Name);
                    foreach (RibbonItem item in panel.GetItems())
                        listItem(item, "      ");
                }
            }
            m_out.WriteLine("Dockable panes:");
            foreach (DockablePane pane in UIApplication.DockablePanes)
                m_out.WriteLine("  {0} \"{1}\" ({2})", pane.Id.Guid, pane.Title, pane.IsShown() ? "shown" : "hidden");
            m_out.WriteLine("Commands:");
            foreach (AddInEntry entry in Entries.Where(e => e.IsCommand))
                m_out.WriteLine("  {0} \"{1}\" [{2}]{3}", entry.FullClassName, entry.Text, Path.GetFileName(entry.Assembly),
                    commandType(entry.AssemblyPath, entry.FullClassName) == null ? " (not built)" : "");
        }

        /// <summary>The command class, or null when its assembly does not hold it (yet).</summary>
        private Type commandType(string assemblyPath, string className)
        {
            try
            {
                string path = Path.IsPathRooted(assemblyPath) ? assemblyPath
                    : m_folders.Select(f => Path.Combine(f, assemblyPath)).FirstOrDefault(File.Exists) ?? assemblyPath;
                return load(path).GetType(className, false);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private void listItem(RibbonItem item, string indent)
        {
            string text = (item.ItemText ?? "").Replace("\r", "").Replace("\n", " ");
            switch (item)
            {
                case PushButton button:
                    m_out.WriteLine("{0}Button {1} \"{2}\" -> {3} [{4}]{5}", indent, button.Name, text, button.ClassName, Path.GetFileName(button.AssemblyName),
                        commandType(button.AssemblyName, button.ClassName) == null ? " (no such class)" : "");
                    break;
                case PulldownButton pulldown:
                    m_out.WriteLine("{0}Pulldown {1} \"{2}\"", indent, pulldown.Name, text);
                    foreach (PushButton button in pulldown.GetItems())
                        listItem(button, indent + "  ");
                    break;
                case ComboBox combo:
                    m_out.WriteLine("{0}ComboBox {1}", indent, combo.Name);
                    foreach (ComboBoxMember member in combo.GetItems())
                        m_out.WriteLine("{0}  Member {1} \"{2}\"", indent, member.Name, member.ItemText);
                    break;
                default:
                    m_out.WriteLine("{0}{1} {2} \"{3}\"", indent, item.GetType().Name, item.Name, text);
                    break;
            }
        }

        /// <summary>
        /// Runs the command whose class has the given full or short name (from a manifest entry or a
        /// ribbon button) through IExternalCommand.Execute; writes its result and message.
        /// </summary>
        public Result Run(string className)
        {
            string assemblyPath;
            string fullName;
            AddInEntry entry = Entries.FirstOrDefault(e => e.IsCommand && matches(e.FullClassName, className));
            PushButton button = entry != null ? null : buttons().FirstOrDefault(b => matches(b.ClassName, className));
            if (entry != null)
            {
                assemblyPath = entry.AssemblyPath;
                fullName = entry.FullClassName;
            }
            else if (button != null)
            {
                assemblyPath = button.AssemblyName;
                fullName = button.ClassName;
            }
            else
                throw new ArgumentException("No manifest entry or ribbon button names the command " + className + ".");

            Type type = commandType(assemblyPath, fullName);
            if (type == null)
                throw new ArgumentException(string.Format("{0} holds no class {1}.", Path.GetFileName(assemblyPath), fullName));
            var command = Activator.CreateInstance(type, true) as IExternalCommand;
            if (command == null)
                throw new ArgumentException(fullName + " is not an external command.");

            var data = new ExternalCommandData(UIApplication);
            string message = "";
            // The message is written whatever the result, and the element set is not read after
            // the command; Revit shows the message and highlights the set's elements only when the
            // command returns Failed.
            var elements = new ElementSet();
            m_out.WriteLine("Running {0}", fullName);
            Result result;
            try
            {
                result = command.Execute(data, ref message, elements);
            }
            catch (Exception e)
            {
                // The host reports a command that throws as failed, and goes on.
                m_out.WriteLine("The command threw {0}", describe(e));
                result = Result.Failed;
            }
            m_out.WriteLine("Result: {0}", result);
            m_out.WriteLine("Message: {0}", message);
            return result;
        }

        /// <summary>Closes the model and the applications, raising the closing events.</summary>
        public void Close()
        {
            if (Document != null)
                raise("DocumentClosing", () => UIApplication.ControlledApplication.RaiseDocumentClosing(new DocumentClosingEventArgs(Document)));
            raise("ApplicationClosing", () => UIApplication.RaiseApplicationClosing());
            foreach (var started in Enumerable.Reverse(m_started))
                raise(started.Key.FullClassName + ".OnShutdown", () => started.Value.OnShutdown(new UIControlledApplication(UIApplication) { ActiveAddInId = new AddInId(started.Key.AddInId) }));
        }

        private IEnumerable<PushButton> buttons()
        {
            foreach (string tab in UIApplication.RibbonTabNames)
                foreach (RibbonPanel panel in UIApplication.GetRibbonPanels(tab))
                    foreach (RibbonItem item in panel.GetItems())
                    {
                        if (item is PushButton button)
                            yield return button;
                        else if (item is PulldownButton pulldown)
                            foreach (PushButton inner in pulldown.GetItems())
                                yield return inner;
                    }
        }

        private static bool matches(string fullName, string name)
        {
            return fullName == name || (fullName != null && fullName.EndsWith("." + name, StringComparison.Ordinal));
        }

        private object create(AddInEntry entry)
        {
            Assembly assembly = load(entry.AssemblyPath);
            Type type = assembly.GetType(entry.FullClassName, false);
            if (type == null)
                throw new TypeLoadException(string.Format("{0} holds no class {1}.", Path.GetFileName(entry.AssemblyPath), entry.FullClassName));
            return Activator.CreateInstance(type, true);
        }

        /// <summary>An assembly already loaded under the same name is used again, as the host loads each once.</summary>
        private static Assembly load(string path)
        {
            string name = Path.GetFileNameWithoutExtension(path);
            Assembly loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => !a.IsDynamic && a.GetName().Name == name);
            return loaded ?? Assembly.LoadFrom(path);
        }

        /// <summary>Dependencies of the add-ins are looked for in the add-in folders.</summary>
        private Assembly resolve(object sender, ResolveEventArgs args)
        {
            string name = new AssemblyName(args.Name).Name;
            Assembly loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => !a.IsDynamic && a.GetName().Name == name);
            if (loaded != null)
                return loaded;
            foreach (string folder in m_folders)
                foreach (string extension in new[] { ".dll", ".exe" })
                {
                    string file = Path.Combine(folder, name + extension);
                    if (File.Exists(file))
                        return Assembly.LoadFrom(file);
                }
            return null;
        }

        /// <summary>A failing event handler is reported and the host goes on, as the host does for add-ins.</summary>
        private void raise(string what, Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                m_out.WriteLine("{0} handler failed: {1}", what, describe(e));
            }
        }

        private static string describe(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null)
                e = e.InnerException;
            if (e is ReflectionTypeLoadException load && load.LoaderExceptions.Length > 0)
                return e.Message + " " + load.LoaderExceptions[0].Message;
            return e.GetType().Name + ": " + e.Message;
        }
    }
}
