using System;
using System.IO;
using System.Linq;
using TFlex;
using TFlex.Model;
using TFlex.Model.Model3D;
using WELBETOR.Plugins.Intergration.EvdaRen;

namespace EvdaRen.Tests
{
    /// <summary>
    /// The plug-in loaded once into the stand-in host, and the inputs the tests make in temporary folders.
    /// </summary>
    static class TestHost
    {
        private static readonly Lazy<Plugin> _plugin = new Lazy<Plugin>(() => Host.Load(new FJPluginFactory()));

        public static Plugin Plugin => _plugin.Value;

        /// <summary>Nodes on the layers A, A.B and A.B.C, and a path on A.</summary>
        public const string Dwg = "# stand-in drawing\nnode A 1.5 2 0\nnode A.B 3 4 0.5\nnode A.B.C 10 10 10\npath A 0 0 0 1 1 1\n";

        /// <summary>Two photos: one at the first node, one within the threshold of the second.</summary>
        public static readonly string Photos = Photo("Detail", "img/a.jpg", "1500", "2000", "0") + Photo("Übersicht", "img/b.jpg", "3000.0004", "4000", "500");

        public static string Photo(string type, string file, string x, string y, string z)
        {
            return $"<FOTO TYPE=\"{type}\" FILENAME=\"{file}\" POSITIONX=\"{x}\" POSITIONY=\"{y}\" POSITIONZ=\"{z}\" />";
        }

        public static string Xml(string photos)
        {
            return $"<?xml version=\"1.0\"?><EXPORT><VERSION>2</VERSION><INSUNITS>4</INSUNITS><NAME>Treppe</NAME><FOTOS>{photos}</FOTOS></EXPORT>";
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "evdaren-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>Writes scan.dwg, scan.xml (unless xml is null) and the photos into folder; returns the DWG's path.</summary>
        public static string WriteExport(string folder, string dwg = Dwg, string xml = "")
        {
            Directory.CreateDirectory(Path.Combine(folder, "img"));
            File.WriteAllText(Path.Combine(folder, "img", "a.jpg"), "a");
            File.WriteAllText(Path.Combine(folder, "img", "b.jpg"), "b");
            if (xml != null)
                File.WriteAllText(Path.Combine(folder, "scan.xml"), xml == "" ? Xml(Photos) : xml);
            File.WriteAllText(Path.Combine(folder, "scan.dwg"), dwg);
            return Path.Combine(folder, "scan.dwg");
        }

        /// <summary>A new saved 3D document in a folder of its own, active, the plug-in attached.</summary>
        public static Document NewDocument()
        {
            _ = Plugin;
            return Host.NewDocument(Path.Combine(NewFolder(), "doc.grb"));
        }

        /// <summary>File > Import of an export into a new document.</summary>
        public static Document Import(string dwg = Dwg, string xml = "")
        {
            Document document = NewDocument();
            Host.Import(WriteExport(NewFolder(), dwg, xml));
            return document;
        }

        public static Node3D[] Nodes(Document document) => Document3D.GetNodes3D(document).ToArray();

        public static string Folder(Document document) => Path.GetDirectoryName(document.FilePath);

        /// <summary>Runs action with other default import options beside the plug-in.</summary>
        public static void WithSettings(string json, Action action)
        {
            string file = Path.Combine(Path.GetDirectoryName(typeof(FJPluginFactory).Assembly.Location), "fj_importsettings.json");
            string saved = File.ReadAllText(file);
            File.WriteAllText(file, json);
            try
            {
                action();
            }
            finally
            {
                File.WriteAllText(file, saved);
            }
        }
    }
}
