// Stand-in for the host CAD program itself: the host's own side that loads a plug-in, opens and
// closes documents, runs commands, offers File > Import and selects objects. The host example and
// the tests drive the plug-in through it.
using System;
using System.Collections.Generic;
using System.Linq;
using TFlex.Model;

namespace TFlex
{
    public static class Host
    {
        public static List<Plugin> Plugins { get; } = new List<Plugin>();

        /// <summary>What the host reported while loading plug-ins, such as a panel it could not create.</summary>
        public static List<string> Reports { get; } = new List<string>();

        /// <summary>When set, every modal dialog is answered as if the user pressed Cancel.</summary>
        public static bool CancelDialogs { get; set; }

        /// <summary>Creates and initialises the plug-in, then asks it for the controls of its panels.</summary>
        public static Plugin Load(PluginFactory factory)
        {
            Plugin plugin = factory.CreateInstance();
            plugin.Initialize();
            Plugins.Add(plugin);
            foreach (PluginFloatingWindow window in plugin.FloatingWindows)
            {
                try
                {
                    if (!plugin.CreateControl(window.Id, out _))
                        Reports.Add($"{factory.Name}: no control for panel {window.Id}");
                }
                catch (Exception ex)
                {
                    Reports.Add($"{factory.Name}: panel {window.Id} could not be created: {ex.GetType().Name}: {ex.Message}");
                }
            }
            return plugin;
        }

        /// <summary>A new empty document, saved at path unless path is null, made active.</summary>
        public static Document NewDocument(string path, bool is3D = true)
        {
            var document = new Document(path, is3D);
            if (path != null)
                document.Save();
            return Activate(document);
        }

        public static Document OpenDocument(string path)
        {
            return Activate(Document.Load(path));
        }

        private static Document Activate(Document document)
        {
            Application.ActiveDocument = document;
            foreach (Plugin plugin in Plugins)
                plugin.DocumentOpened(new DocumentEventArgs(document));
            return document;
        }

        /// <summary>Asks the plug-in for the state of its command; true when it enabled it.</summary>
        public static bool UpdateCommand(Plugin plugin, uint commandId)
        {
            var command = new CommandUI(commandId, Application.ActiveDocument);
            plugin.UpdateCommand(command);
            return command.Enabled;
        }

        public static void RunCommand(Plugin plugin, uint commandId)
        {
            plugin.RunCommand(new CommandEventArgs(commandId, Application.ActiveDocument));
        }

        /// <summary>The filters the plug-ins add to the File > Import dialog.</summary>
        public static List<ImportFilter> ImportFilters()
        {
            var filters = new List<ImportFilter>();
            foreach (Plugin plugin in Plugins)
            {
                var args = new ShowingImportExportDialogEventArgs(plugin);
                plugin.ShowingImportDialog(args);
                filters.AddRange(args.Filters);
            }
            return filters;
        }

        /// <summary>
        /// File > Import with the first filter whose patterns take the file; its plug-in imports
        /// it into the active document. False when no filter takes the file.
        /// </summary>
        public static bool Import(string file)
        {
            ImportFilter filter = ImportFilters().FirstOrDefault(x => x.Expression.Split('|')
                .Where((_, i) => i % 2 == 1).SelectMany(p => p.Split(';'))
                .Any(p => file.EndsWith(p.TrimStart('*'), StringComparison.OrdinalIgnoreCase)));
            if (filter == null)
                return false;
            filter.Plugin.ImportDialogShown(new ImportExportDialogShownEventArgs(Application.ActiveDocument, file, filter.Id));
            return true;
        }

        /// <summary>The user selects objects in the document; its attached plug-ins are told.</summary>
        public static void Select(Document document, params ModelObject[] objects)
        {
            document.Selection.Objects = objects.ToList();
            foreach (Plugin plugin in document.AttachedPlugins)
                plugin.SelectionChanged(new DocumentEventArgs(document));
        }

        public static void Close(Document document)
        {
            foreach (Plugin plugin in Plugins)
                plugin.DocumentClosing(new DocumentEventArgs(document));
            document.Close();
        }
    }
}
