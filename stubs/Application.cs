// Stand-in for the host CAD's API: the application object a plug-in reaches statically.
using System.IO;
using TFlex.Model;

namespace TFlex
{
    public static class Application
    {
        public static Document ActiveDocument { get; internal set; }

        public static MainWindow ActiveMainWindow { get; } = new MainWindow();

        /// <summary>Opens a saved document without making it the active one.</summary>
        public static Document OpenDocument(string path, bool visible)
        {
            return Document.Load(path);
        }

        /// <summary>
        /// A file of the host's own installation; the stand-in keeps these beside its assembly.
        /// </summary>
        public static string GetSystemFilePath(string relativePath, bool checkExists)
        {
            string root = Path.GetDirectoryName(typeof(Application).Assembly.Location);
            string path = Path.Combine(root, relativePath.Replace('\\', Path.DirectorySeparatorChar));
            return !checkExists || File.Exists(path) ? path : null;
        }
    }

    /// <summary>The stand-in shows no window, so the wait cursor is only kept as a flag.</summary>
    public class MainWindow
    {
        /// <summary>True from StartWaitCursor until EndWaitCursor: the main window shows busy.</summary>
        public bool Waiting { get; private set; }

        public void StartWaitCursor()
        {
            Waiting = true;
        }

        public void EndWaitCursor()
        {
            Waiting = false;
        }
    }
}
