/*
 * Tests that load the plug-in into Host and run each user job through it: registering the command
 * and panels, enabling the command, File > Import from a folder or a zip, and inserting an
 * imported file as a fragment. Every test shares one plug-in instance, which TestHost loads lazily
 * on first use. Each document lives in a fresh temporary folder. Imports create the target
 * document before calling Host.Import, and the fragment test saves the imported document before
 * inserting it.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json.Linq;
using TFlex;
using TFlex.Model;
using TFlex.Model.Model3D;
using WELBETOR.Plugins.Intergration.EvdaRen;
using WELBETOR.Plugins.Intergration.EvdaRen.Data;
using Xunit;

namespace EvdaRen.Tests
{
    /// <summary>
    /// One test a job, through the plug-in as the stand-in host loads and calls it.
    /// </summary>
    public class PluginJobTests
    {
        [Fact]
        public void Loading_RegistersImportCommandAndBothPanels()
        {
            var factory = new FJPluginFactory();
            Assert.Equal("IN-CAD EvdaRen Plugin", factory.Name);
            Assert.Equal(new Guid("ff10733a-01f0-40d2-8bbe-a18fb5f6622b"), factory.ID);

            Plugin plugin = TestHost.Plugin;
            // Exactly one command is expected, so Single fails if the plug-in registers more.
            var command = Assert.Single(plugin.Commands).Value;
            Assert.Equal("EvdaRen Export", command.Prompt);
            Assert.NotNull(command.SmallIcon);
            // Collection checks order too: the main panel comes first and is shown, and the
            // preview panel starts hidden.
            Assert.Collection(plugin.FloatingWindows,
                x => { Assert.Equal("Evdaren", x.Caption); Assert.True(x.Visible); },
                x => { Assert.Equal("Evdaren Vorschau", x.Caption); Assert.False(x.Visible); });
        }

        [Fact]
        public void ImportCommand_IsEnabledOnlyForAnActive3DDocument()
        {
            uint command = TestHost.Plugin.Commands.Keys.Single();

            // First case: the document just created is closed, so it is not the active one.
            Host.Close(TestHost.NewDocument());
            Assert.False(Host.UpdateCommand(TestHost.Plugin, command));

            // Second case: a document made with is3D false and no path, which is active but not
            // 3D.
            Host.NewDocument(null, is3D: false);
            Assert.False(Host.UpdateCommand(TestHost.Plugin, command));

            TestHost.NewDocument();
            Assert.True(Host.UpdateCommand(TestHost.Plugin, command));
        }

        [Fact]
        public void FileImport_CopiesExportAndLinksPhotosToNodes()
        {
            Document document = TestHost.Import();

            // The copied export goes into a subfolder named after the DWG file (scan.dwg gives
            // scan), beside the document.
            string work = Path.Combine(TestHost.Folder(document), "scan");
            Assert.True(File.Exists(Path.Combine(work, "scan.dwg")));
            Assert.True(File.Exists(Path.Combine(work, "scan.xml")));
            Assert.True(File.Exists(Path.Combine(work, "img", "b.jpg")));

            Node3D[] nodes = TestHost.Nodes(document);
            Assert.Equal(3, nodes.Length);
            // The stored path is the subfolder joined with FILENAME exactly as the XML writes it,
            // so separators can be mixed.
            AssertLink(nodes[0], Path.Combine("scan", "img/a.jpg"), "Detail");
            // The XML positions are a thousand times the node coordinates. 3000.0004,4000,500
            // becomes 3.0000004,4,0.5, close enough to node A.B at 3,4,0.5 to link.
            AssertLink(nodes[1], Path.Combine("scan", "img/b.jpg"), "Übersicht");
            // Node A.B.C at 10,10,10 has no photo near it, so it gets no path attribute.
            Assert.Null(nodes[2].GetAttributes().GetTextAttributeIfExist("fj-image-path"));

            ModelAttributes attributes = document.GetAttributes();
            Assert.Equal(1, attributes.GetIntAttribute("fj-fragment"));
            Assert.Equal(3, attributes.GetIntAttribute("fj-nodecount"));
            Assert.Equal(nodes.Select(x => x.Name), Enumerable.Range(0, 3).Select(i => attributes.GetTextAttribute("fj-nodename-" + i)));
            // Document attributes are indexed by node order. An unlinked node's type is an empty
            // string, not a missing attribute.
            Assert.Equal(new[] { "Detail", "Übersicht", "" }, Enumerable.Range(0, 3).Select(i => attributes.GetTextAttribute("fj-nodetype-" + i)));
            Assert.Single(document.GetObjects().OfType<Path3D>());
            Assert.All(document.GetObjects().OfType<Object3D>(), x => Assert.True(x.External));
            Assert.Empty(document.Diagnostics);
        }

        [Fact]
        public void FileImport_ReadsZipWhoseFilesSitInAWrapperFolder()
        {
            string export = TestHost.NewFolder();
            TestHost.WriteExport(Path.Combine(export, "Export"));
            string zip = Path.Combine(TestHost.NewFolder(), "paket.zip");
            // CreateFromDirectory is given the parent folder, so every entry sits under Export/
            // inside the archive.
            ZipFile.CreateFromDirectory(export, zip);
            Document document = TestHost.NewDocument();

            Assert.True(Host.Import(zip));

            // The copy is named after the zip file, paket, not after the wrapper folder.
            Assert.True(File.Exists(Path.Combine(TestHost.Folder(document), "paket", "scan.dwg")));
            Node3D[] nodes = TestHost.Nodes(document);
            AssertLink(nodes[0], Path.Combine("paket", "img/a.jpg"), "Detail");
            AssertLink(nodes[1], Path.Combine("paket", "img/b.jpg"), "Übersicht");
        }

        [Fact]
        public void FragmentInsert_StoresPhotosPerNodeAndHidesUnlinkedNodes()
        {
            Document imported = TestHost.Import();
            // The fragment is read from disk, so the import's attributes must be saved first.
            imported.Save();
            Document target = Host.NewDocument(Path.Combine(TestHost.NewFolder(), "master.grb"));

            Fragment3D fragment = target.InsertFragment(imported.FilePath);

            ReferenceNode3D[] references = fragment.Reference.Cast<ReferenceNode3D>().ToArray();
            Assert.True(fragment.Separated);
            Assert.Equal(1, fragment.GetAttributes().GetIntAttribute("fj-fragment"));
            // The fragment keeps one attribute per reference node, keyed by the node's name,
            // holding JSON with image and type.
            JObject photo = JObject.Parse(fragment.GetAttributes().GetTextAttribute(references[1].Name));
            Assert.Equal(Path.Combine("scan", "img/b.jpg"), (string)photo["image"]);
            Assert.Equal("Übersicht", (string)photo["type"]);
            Assert.Equal("", fragment.GetAttributes().GetTextAttribute(references[2].Name));
            Assert.Equal(new[] { true, true, false }, references.Select(x => x.VisibleInScene));

            // Selecting a linked node reaches the plug-in, which goes on without the panels Mono cannot create.
            Host.Select(target, references[0]);

            // The fragment's links resolve against the inserted file, and its nodes change visibility.
            IFJImportedObject importedObject = FJImportedObjectFactory.FromObject(fragment);
            IImageNodeLink link = importedObject.GetImageNodeLinks().First();
            // The path resolves against the imported file's folder, not the target document's.
            Assert.Equal(Path.Combine(TestHost.Folder(imported), "scan", "img/a.jpg"), link.GetImagePath());
            // With both flags true, only the listed node stays visible: the second linked node is
            // hidden as well.
            importedObject.ChangeNodeVibility(new[] { link.NodeId }, true, true);
            Assert.Equal(new[] { true, false, false }, references.Select(x => x.VisibleInScene));
            Assert.Equal(new[] { link.NodeId }, importedObject.GetVisibleNodeLinks().Select(x => x.NodeId));
        }

        private static void AssertLink(Node3D node, string path, string type)
        {
            Assert.Equal(path, node.GetAttributes().GetTextAttribute("fj-image-path"));
            Assert.Equal(type, node.GetAttributes().GetTextAttribute("fj-image-type"));
        }
    }
}
