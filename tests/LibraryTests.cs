/*
 * These xUnit tests call the plug-in's library parts directly: the XML reader factory, the JSON
 * settings, the view of an imported document's nodes and their photo links, the object mark
 * manager and the Command class. Some of them first run a full import through TestHost, only to
 * get a document with nodes to work on. The mark test reads MarkManager.Shown, the static list in
 * which every manager records what the view would show.
 */
using System.IO;
using System.Linq;
using System.Text;
using TFlex;
using TFlex.Model;
using TFlex.Model.Model3D;
using TFlex.Model.Model3D.Visual;
using WELBETOR.Plugins.Intergration;
using WELBETOR.Plugins.Intergration.EvdaRen;
using WELBETOR.Plugins.Intergration.EvdaRen.Data;
using WELBETOR.Plugins.Intergration.EvdaRen.Xml;
using Xunit;

namespace EvdaRen.Tests
{
    /// <summary>
    /// The plug-in's library calls that the jobs rest on.
    /// </summary>
    public class LibraryTests
    {
        [Fact]
        public void XmlReaderFactory_DetectsTheExportAndReadsItsPhotos()
        {
            string folder = TestHost.NewFolder();
            string export = Path.Combine(folder, "scan.xml");
            File.WriteAllText(export, TestHost.Xml(TestHost.Photo("Detail", "img/a.jpg", "1500,5", "-2000", "0.25")));
            string other = Path.Combine(folder, "other.xml");
            File.WriteAllText(other, "<EXPORT><NAME>Treppe</NAME></EXPORT>");

            // FJTargetType.None is passed; the factory decides from the file itself whether it can
            // read it.
            FJExportedData data = FJXmlReaderFactory.CreateReader(FJTargetType.None, export).ReadFJImageExport(export);

            // Version "2", INSUNITS "4" and the name "Treppe" are the header that TestHost.Xml
            // writes, and they stay strings.
            Assert.Equal(("2", "4", "Treppe"), (data.Version, data.INSUNITS, data.Name));
            FJExportedImageDataEntry photo = Assert.Single(data.Images);
            Assert.Equal(("Detail", "img/a.jpg"), (photo.Type, photo.Path));
            // "1500,5" reads as 1500.5, so a comma is accepted as the decimal separator alongside
            // the dot in "0.25".
            Assert.Equal((1500.5, -2000, 0.25), (photo.Coordinates.X, photo.Coordinates.Y, photo.Coordinates.Z));
            // other.xml has an EXPORT root with a NAME but not the shape of the export, so the
            // factory gives null rather than a reader.
            Assert.Null(FJXmlReaderFactory.CreateReader(FJTargetType.None, other));

            // A file in the single-byte encoding that its declaration names is read in that encoding.
            Encoding latin1 = Encoding.GetEncoding("ISO-8859-1");
            // The Replace adds an encoding to the XML declaration. "Übersicht" written as
            // single-byte Latin-1 is not valid UTF-8, so the last photo's type only comes back
            // intact if the reader honours the declared encoding.
            File.WriteAllText(export, TestHost.Xml(TestHost.Photos).Replace("?>", " encoding=\"ISO-8859-1\"?>"), latin1);
            Assert.Equal("Übersicht", FJXmlReaderFactory.CreateReader(FJTargetType.None, export).ReadFJImageExport(export).Images.Last().Type);
        }

        [Fact]
        public void Settings_RoundTripThroughJsonAndFallBackToDefaults()
        {
            string file = Path.Combine(TestHost.NewFolder(), "settings.json");
            new FJSettings
            {
                IdenticalCoordinatesDistanceThreshold = 0.5,
                RemoveDublicateCoordinateNodes = true,
                ConvertLayerStructureToFolderStructure = true,
                LayerStructureRootName = "Wurzel",
            }.SaveToJsonFile(file);

            // The JSON uses the same snake_case keys as the settings strings that the import tests
            // pass to WithSettings.
            Assert.Contains("\"layer_root_name\": \"Wurzel\"", File.ReadAllText(file));
            FJSettings loaded = FJSettings.LoadFromJsonFile(file);
            Assert.Equal((0.5, true, true, "Wurzel"), (loaded.IdenticalCoordinatesDistanceThreshold, loaded.RemoveDublicateCoordinateNodes,
                loaded.ConvertLayerStructureToFolderStructure, loaded.LayerStructureRootName));
            // A missing file gives the defaults without reporting anything.
            Assert.Equal(default(FJSettings), FJSettings.LoadFromJsonFile(file + ".missing"));

            // An unreadable file gives the defaults and reports the error in the active document.
            Document document = TestHost.NewDocument();
            File.WriteAllText(file, "{ kaputt");
            Assert.Equal(default(FJSettings), FJSettings.LoadFromJsonFile(file));
            // The document just created is the active one, so it receives the single diagnostic,
            // an Error.
            Assert.Equal(DiagnosticsMessageType.Error, Assert.Single(document.Diagnostics).Type);
        }

        [Fact]
        public void DocumentImport_ListsLinksAndChangesNodeVisibility()
        {
            Document document = TestHost.Import();
            Node3D[] nodes = TestHost.Nodes(document);
            uint[] ids = nodes.Select(x => (uint)x.ObjectId).ToArray();

            IFJImportedObject imported = FJImportedObjectFactory.FromObject(nodes[0]);

            IImageNodeLink[] links = imported.GetImageNodeLinks().ToArray();
            // Only the first two of the three nodes carry a photo, so only they get links.
            Assert.Equal(new[] { ids[0], ids[1] }, links.Select(x => x.NodeId));
            // The link resolves the photo's relative path against the folder the import copied
            // into.
            Assert.Equal(Path.Combine(TestHost.Folder(document), "scan", "img/a.jpg"), links[0].GetImagePath());
            Assert.Equal("Detail", links[0].GetNodeType());

            imported.ChangeNodeVibility(new[] { ids[0] }, false, false);
            // With the last flag false, only the listed node is hidden and the others keep their
            // state.
            Assert.Equal(new[] { false, true, true }, nodes.Select(x => x.VisibleInScene));
            // The third node is visible too, but it has no photo, so it has no link either.
            Assert.Equal(new[] { ids[1] }, imported.GetVisibleNodeLinks().Select(x => x.NodeId));

            imported.ChangeNodeVibility(new[] { ids[0] }, true, true);
            // With the last flag true, the listed node is shown and every other node is hidden:
            // true, false, false.
            Assert.Equal(new[] { true, false, false }, nodes.Select(x => x.VisibleInScene));
            // The visibility change must not leave the document in an open change.
            Assert.False(document.IsChanging());
            // A path is not an imported node, so the factory gives null for it.
            Assert.Null(FJImportedObjectFactory.FromObject(document.GetObjects().OfType<Path3D>().Single()));
        }

        [Fact]
        public void MarkManager_SelectionWinsOverHighlightAndDistinctKeepsTheNewest()
        {
            Document document = Host.NewDocument(null);
            Object3D a = new Model3DObjectGroup(document, "a", ObjectType.Model3DObjectGroup);
            Object3D b = new Model3DObjectGroup(document, "b", ObjectType.Model3DObjectGroup);
            Object3D c = new Model3DObjectGroup(document, "c", ObjectType.Model3DObjectGroup);

            using (var manager = new ObjectMarkManager())
            {
                manager.Highlight(a);
                manager.Select(a);
                manager.Highlight(a);
                manager.Highlight(b);
                manager.Highlight(c);
                manager.UpdateStyles(document);
                // Of the three highlights only c shows as Glowing, and b shows nothing. The
                // selection of a outranks its highlight, so a appears once, as Blinking, after the
                // highlight.
                Assert.Equal(new[] { (c, MarkManager.Style.Glowing), (a, MarkManager.Style.Blinking) }, MarkManager.Shown.Select(x => (x.Key, x.Value)));

                manager.Select(b);
                // Passing true replaces the selection, so b drops out, and c's selection again
                // wins over its highlight.
                manager.Select(c, true);
                manager.UpdateStyles(document);
                Assert.Equal(new[] { (c, MarkManager.Style.Blinking) }, MarkManager.Shown.Select(x => (x.Key, x.Value)));
            }
            // Disposing the manager removes all of its marks from the shared Shown list.
            Assert.Empty(MarkManager.Shown);
        }

        [Fact]
        public void Command_RunsItsActionAndAsksItsCallback()
        {
            int runs = 0, changes = 0;
            var command = new Command(() => runs++);
            command.CanExecuteChanged += (sender, e) => changes++;

            Assert.True(command.CanExecute(null));
            command.Execute(null);
            // A command built from a parameterless action can always execute, and one Execute both
            // runs the action and raises CanExecuteChanged once.
            Assert.Equal((1, 1), (runs, changes));

            var guarded = new Command(x => runs += (int)x, x => x is int);
            // The predicate accepts only ints, so the string "zwei" is refused.
            Assert.False(guarded.CanExecute("zwei"));
            guarded.Execute(2);
            // The action adds its argument, so runs goes from 1 to 3.
            Assert.Equal(3, runs);
        }
    }
}
