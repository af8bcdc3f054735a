// Stand-in for the host CAD's API: the plug-in base class, its factory, the panels and the
// event arguments the host hands to a plug-in. The stand-in host (Host.cs) calls the handlers.
using System;
using System.Collections.Generic;
using System.Drawing;
using TFlex.Command;
using TFlex.Model;

namespace TFlex
{
    public abstract class PluginFactory
    {
        public abstract string Name { get; }

        public abstract Guid ID { get; }

        public abstract Plugin CreateInstance();
    }

    public abstract class Plugin
    {
        protected Plugin(PluginFactory factory)
        {
        }

        /// <summary>Commands by id, as the plug-in registered them.</summary>
        public Dictionary<uint, CommandParameters> Commands { get; } = new Dictionary<uint, CommandParameters>();

        public List<PluginFloatingWindow> FloatingWindows { get; } = new List<PluginFloatingWindow>();

        protected void RegisterCommand(Enum id, CommandParameters parameters)
        {
            Commands[Convert.ToUInt32(id)] = parameters;
        }

        protected void RegisterObjectTypeIcon(int type, Icon icon)
        {
        }

        protected PluginFloatingWindow CreateFloatingWindow(uint id, string name, FloatingWindowParameters parameters)
        {
            var window = new PluginFloatingWindow(id) { Visible = parameters == FloatingWindowParameters.DefaultVisible };
            FloatingWindows.Add(window);
            return window;
        }

        protected virtual void OnInitialize() { }

        protected virtual void OnCreateTools() { }

        protected virtual bool CreateFloatingWindowControl(uint id, out PropertiesWindowFormBase control)
        {
            control = null;
            return false;
        }

        protected virtual void ShowingImportDialogEventHandler(ShowingImportExportDialogEventArgs args) { }

        protected virtual void ImportDialogShownEventHandler(ImportExportDialogShownEventArgs args) { }

        protected virtual void OnUpdateCommand(CommandUI command) { }

        protected virtual void OnCommand(CommandEventArgs args) { }

        protected virtual void DocumentOpenEventHandler(DocumentEventArgs args) { }

        protected virtual void ClosingDocumentEventHandler(DocumentEventArgs args) { }

        protected virtual void ObjectCreatedEventHandler(ObjectEventArgs args) { }

        protected virtual void SelectionChangedEventHandler(DocumentEventArgs args) { }

        protected virtual void AfterUndoActionEventHandler(DocumentEventArgs args) { }

        // The host's entry points into the protected handlers.
        internal void Initialize() { OnInitialize(); OnCreateTools(); }
        internal bool CreateControl(uint id, out PropertiesWindowFormBase control) => CreateFloatingWindowControl(id, out control);
        internal void ShowingImportDialog(ShowingImportExportDialogEventArgs args) => ShowingImportDialogEventHandler(args);
        internal void ImportDialogShown(ImportExportDialogShownEventArgs args) => ImportDialogShownEventHandler(args);
        internal void UpdateCommand(CommandUI command) => OnUpdateCommand(command);
        internal void RunCommand(CommandEventArgs args) => OnCommand(args);
        internal void DocumentOpened(DocumentEventArgs args) => DocumentOpenEventHandler(args);
        internal void DocumentClosing(DocumentEventArgs args) => ClosingDocumentEventHandler(args);
        internal void ObjectCreated(ObjectEventArgs args) => ObjectCreatedEventHandler(args);
        internal void SelectionChanged(DocumentEventArgs args) => SelectionChangedEventHandler(args);
    }

    public enum FloatingWindowParameters
    {
        None,
        DefaultVisible
    }

    public class PluginFloatingWindow
    {
        internal PluginFloatingWindow(uint id)
        {
            Id = id;
        }

        public uint Id { get; }

        public bool Visible { get; set; }

        public string Caption { get; set; }

        public Icon Icon { get; set; }
    }

    public class RibbonTab
    {
        public RibbonTab(string name, Guid id, Plugin plugin)
        {
        }

        public RibbonGroup AddGroup(string name) => new RibbonGroup();
    }

    public class RibbonGroup
    {
    }

    public class DocumentEventArgs : EventArgs
    {
        internal DocumentEventArgs(Document document)
        {
            Document = document;
        }

        public Document Document { get; }
    }

    public class ObjectEventArgs : DocumentEventArgs
    {
        internal ObjectEventArgs(Document document, ModelObject obj) : base(document)
        {
            Object = obj;
        }

        public ModelObject Object { get; }
    }

    public class CommandEventArgs : DocumentEventArgs
    {
        internal CommandEventArgs(uint commandId, Document document) : base(document)
        {
            CommandID = commandId;
        }

        public uint CommandID { get; }
    }

    public class CommandUI
    {
        internal CommandUI(uint id, Document document)
        {
            ID = id;
            Document = document;
        }

        public uint ID { get; }

        public Document Document { get; }

        public bool Enabled { get; private set; }

        public void Enable(bool enable)
        {
            Enabled = enable;
        }
    }

    public class ImportFilter
    {
        internal ImportFilter(Plugin plugin, string expression, uint id)
        {
            Plugin = plugin;
            Expression = expression;
            Id = id;
        }

        public Plugin Plugin { get; }

        /// <summary>"Name|*.a;*.b", as in a Windows Forms file dialog.</summary>
        public string Expression { get; }

        public uint Id { get; }
    }

    public class ShowingImportExportDialogEventArgs : EventArgs
    {
        internal ShowingImportExportDialogEventArgs(Plugin plugin)
        {
            _plugin = plugin;
        }

        private readonly Plugin _plugin;

        public List<ImportFilter> Filters { get; } = new List<ImportFilter>();

        public void AddFilter(string expression, uint id, string description, string group)
        {
            Filters.Add(new ImportFilter(_plugin, expression, id));
        }
    }

    public class ImportExportDialogShownEventArgs : DocumentEventArgs
    {
        internal ImportExportDialogShownEventArgs(Document document, string filePath, uint filterId) : base(document)
        {
            FilePath = filePath;
            FilterId = filterId;
        }

        public string FilePath { get; }

        public uint FilterId { get; }
    }
}
