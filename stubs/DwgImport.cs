// Stand-in for the host CAD's API: the import of a drawing into a document.
// Real DWG is a binary format that no served package reads, so the stand-in reads a plain text
// file of its own instead, one object a line, numbers with a dot:
//   node LAYER X Y Z
//   path LAYER X1 Y1 Z1 X2 Y2 Z2 ...      (two or more points)
// LAYER is a layer name without spaces, such as A or A.B. Empty lines and lines starting with #
// are skipped. Each layer name becomes one Layer of the document (an existing one of that name is
// reused), and each line a Node3D or Path3D with a unique name on that layer. Import returns false,
// and creates nothing, for a file it cannot read or a line it does not know.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TFlex.Model.Model3D;
using TFlex.Model.Model3D.Geometry;

namespace TFlex.Model
{
    public class ImportFrom3dCommon
    {
        private readonly Document _document;

        public ImportFrom3dCommon(Document document)
        {
            _document = document;
        }

        public bool ImportSolidBodies { get; set; }

        public bool Import3DNodes { get; set; }

        public bool ImportLayers { get; set; }

        public bool ImportSheetBodies { get; set; }

        public bool ImportWireBodies { get; set; }

        public double SewTolerance { get; set; }

        public bool CheckImportGeomerty { get; set; }

        public bool RecognizeAnnotation { get; set; }

        public ImportFrom3dOption Heal { get; set; }

        public ImportFrom3dOption CreateAccurateEdges { get; set; }

        public ImportFrom3dMode Mode { get; set; }

        public bool Import(string path)
        {
            var lines = new List<string[]>();
            try
            {
                foreach (string line in File.ReadAllLines(path))
                {
                    string[] f = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    if (f.Length == 0 || f[0].StartsWith("#"))
                        continue;
                    int numbers = f.Skip(2).Select(Document.Parse).Count();
                    if (!(f[0] == "node" && numbers == 3) && !(f[0] == "path" && numbers >= 6 && numbers % 3 == 0))
                        return false;
                    lines.Add(f);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is FormatException)
            {
                return false;
            }

            foreach (string[] f in lines)
            {
                Layer layer = ImportLayers ? Layer.Get(_document, f[1]) : null;
                if (f[0] == "node" && Import3DNodes)
                    new Node3D(_document, _document.UniqueName("Node_"), layer, new Point3D(Document.Parse(f[2]), Document.Parse(f[3]), Document.Parse(f[4])));
                else if (f[0] == "path" && ImportWireBodies)
                    new Path3D(_document, _document.UniqueName("Path_"), layer);
            }
            return true;
        }
    }

    [Flags]
    public enum ImportFrom3dOption
    {
        HealOn = 1,
        EdgesNatural = 2,
        EdgesRecreate = 4
    }

    public enum ImportFrom3dMode
    {
        Objects
    }
}
