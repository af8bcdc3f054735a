/*
 * These xUnit tests run the EvdaRen import end to end through the test host and then check what it
 * left behind: the document's diagnostics, the nodes, groups and fragments it created, their
 * attributes, and the files copied into the document's folder. Most tests build an export with
 * TestHost and import it into a new document. The plug-in's Mode and Host.CancelDialogs outlast a
 * single test, so the tests that change them set them back in a finally block. The last two tests
 * call the import manager and the import parameters directly, without running an import.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using TFlex;
using TFlex.Model;
using TFlex.Model.Model3D;
using WELBETOR.Plugins.Intergration.EvdaRen;
using WELBETOR.Plugins.Intergration.EvdaRen.Importer;
using Xunit;

namespace EvdaRen.Tests
{
    /// <summary>
    /// The rules and error paths of the import.
    /// </summary>
    public class ImportRuleTests
    {
        [Fact]
        public void UnsavedDocument_IsRefused()
        {
            // The value is thrown away and only the read matters, because this test makes its
            // document through Host directly rather than through a TestHost helper.
            _ = TestHost.Plugin;
            Document document = Host.NewDocument(null);

            Host.Import(TestHost.WriteExport(TestHost.NewFolder()));

            // The message reads "The document must be saved first!" and is the only diagnostic; no
            // node may be created before the refusal.
            Assert.Equal("Das Dokument muss zuerst gespeichert werden!", Assert.Single(document.Diagnostics).Text);
            Assert.Empty(TestHost.Nodes(document));
            // The main window must leave its waiting state even though the import stops early.
            Assert.False(Application.ActiveMainWindow.Waiting);
        }

        [Fact]
        public void DwgWithoutXml_IsRefused()
        {
            Document document = TestHost.Import(xml: null);

            // The message begins "File cannot be found." and must be the only diagnostic when no
            // XML lies beside the DWG.
            Assert.StartsWith("Datei kann nicht gefunden werden.", Assert.Single(document.Diagnostics).Text);
            Assert.Empty(TestHost.Nodes(document));
        }

        [Fact]
        public void ZipWithoutOrWithTwoDwgs_IsRefused()
        {
            // Two passes: with null the zip holds the export without any DWG; with "other.dwg" it
            // holds two DWGs, scan.dwg and other.dwg.
            foreach (string secondDwg in new[] { null, "other.dwg" })
            {
                string export = TestHost.NewFolder();
                // WriteExport returns the path of the DWG it wrote (the later tests import that
                // path), so deleting it leaves only the rest of the export in the folder.
                File.Delete(TestHost.WriteExport(export));
                if (secondDwg != null)
                {
                    File.WriteAllText(Path.Combine(export, "scan.dwg"), TestHost.Dwg);
                    File.WriteAllText(Path.Combine(export, secondDwg), TestHost.Dwg);
                }
                string zip = Path.Combine(TestHost.NewFolder(), "paket.zip");
                ZipFile.CreateFromDirectory(export, zip);
                Document document = TestHost.NewDocument();

                Host.Import(zip);

                // The message reads "In the chosen archive there are no or several DWG files!" and
                // is the same for both cases.
                Assert.StartsWith("In dem gewählten Archiv ist keine bzw. mehrere DWG Dateien!", Assert.Single(document.Diagnostics).Text);
                Assert.Empty(TestHost.Nodes(document));
            }
        }

        [Fact]
        public void XmlWithAMissingCoordinateOrFileName_FailsTheImportWithAMessage()
        {
            // The extra photo has no POSITIONZ, so reading the XML fails as a whole; fj-fragment
            // stays 0 and no node gets an image path, not even from the valid photos.
            Document document = TestHost.Import(xml: TestHost.Xml(TestHost.Photos + "<FOTO TYPE=\"Detail\" FILENAME=\"c.jpg\" POSITIONX=\"1\" POSITIONY=\"2\" />"));

            Assert.Contains("Could not parse EvdaRen exported xml file", Assert.Single(document.Diagnostics).Text);
            Assert.Equal(0, document.GetAttributes().GetIntAttribute("fj-fragment"));
            Assert.All(TestHost.Nodes(document), x => Assert.Null(x.GetAttributes().GetTextAttributeIfExist("fj-image-path")));

            // A photo without a file name fails the processing step that follows the import.
            document = TestHost.Import(xml: TestHost.Xml(TestHost.Photo("Detail", "", "1500", "2000", "0")));
            // Here the XML reads, but a photo whose FILENAME is "" fails the next step with "Path
            // is empty", and the document again gets no fragment number.
            Assert.Contains("Path is empty", Assert.Single(document.Diagnostics).Text);
            Assert.Equal(0, document.GetAttributes().GetIntAttribute("fj-fragment"));
        }

        [Fact]
        public void DuplicateNodes_AreRemovedUnderRemoveDublicateNodes()
        {
            TestHost.WithSettings("{ \"identical_threshold\": 0.001, \"remove_dublicate_nodes\": true }", () =>
            {
                // With the threshold at 0.001, the first two nodes lie 0.0005 apart in Z, so they
                // count as one. The first of the pair (Z 0) is kept, which leaves the Z values 0
                // and 0.5 and a node count of 2.
                Document document = TestHost.Import("node A 1.5 2 0\nnode A 1.5 2 0.0005\nnode A 3 4 0.5\n");

                Node3D[] nodes = TestHost.Nodes(document);
                Assert.Equal(new[] { 0.0, 0.5 }, nodes.Select(x => x.Geometry.Point.Z));
                Assert.Equal(2, document.GetAttributes().GetIntAttribute("fj-nodecount"));
                // The kept node still carries the photo link, which shows that the photo attached
                // to the first node is not dropped along with the duplicate.
                Assert.Equal("Detail", nodes[0].GetAttributes().GetTextAttribute("fj-image-type"));
            });
        }

        [Fact]
        public void DottedLayerNames_BecomeNestedGroupsUnderTheRootName()
        {
            TestHost.WithSettings("{ \"identical_threshold\": 0.001, \"convert_layers_to_folders\": true, \"layer_root_name\": \"Wurzel\" }", () =>
            {
                // X.B shares its last name with A.B; its child D stays under X.B.
                Document document = TestHost.Import(TestHost.Dwg + "node X 20 20 20\nnode X.B 21 21 21\nnode X.B.D 22 22 22\n");

                var groups = document.GetObjects().OfType<Model3DObjectGroup>().Select(x => x.Name + ": " + string.Join(", ", x.Items.Select(y => y.Name)));
                // Each group is named after the last part of its dotted layer, so there are two
                // groups named B, one under A and one under X, and each keeps its own children.
                // Nodes are named Node_1, Node_2 and so on in import order across both layers.
                Assert.Equal(new[] { "Wurzel: A, X", "A: Node_1, Path_1, B", "B: Node_2, C", "C: Node_3", "X: Node_4, B", "B: Node_5, D", "D: Node_6" }, groups);
            });
        }

        [Fact]
        public void SecondImportOfTheSameFile_GetsANewIndexedFolder()
        {
            Document document = TestHost.NewDocument();
            string dwg = TestHost.WriteExport(TestHost.NewFolder());

            Host.Import(dwg);
            Host.Import(dwg);

            // The first import of scan.dwg copies into the folder "scan", so the second, from the
            // same file, goes to "scan_0".
            Assert.True(File.Exists(Path.Combine(TestHost.Folder(document), "scan_0", "scan.dwg")));
            // Index 3 is the first node of the second import, because each import of the default
            // export makes three nodes. The path stays relative to the document folder and keeps
            // the forward slash of the XML's FILENAME.
            Assert.Equal(Path.Combine("scan_0", "img/a.jpg"), TestHost.Nodes(document)[3].GetAttributes().GetTextAttribute("fj-image-path"));
        }

        [Fact]
        public void CancelledImportDialog_ImportsNothingButKeepsTheCopies()
        {
            Host.CancelDialogs = true;
            try
            {
                Document document = TestHost.Import();

                // Cancelling the dialog must create no object at all, not even a layer, although
                // the export was already copied into "scan".
                Assert.Empty(document.GetObjects());
                Assert.True(File.Exists(Path.Combine(TestHost.Folder(document), "scan", "scan.xml")));
            }
            finally
            {
                // The flag is shared, so it is reset even when an assertion fails; otherwise later
                // tests would cancel their dialogs too.
                Host.CancelDialogs = false;
            }
        }

        [Fact]
        public void FragmentMode_ImportsIntoADocumentOfItsOwnAndInsertsThat()
        {
            var plugin = (FJPlugin)TestHost.Plugin;
            plugin.Mode = FJPlugin.ImportMode.ToFragment;
            try
            {
                Document document = TestHost.Import();

                Fragment3D fragment = Assert.Single(document.GetObjects().OfType<Fragment3D>());
                // In this mode the export's own document is saved as scan.grb under "Evdaren
                // Imports\scan" beside the host document, and the host document only gets the
                // fragment that points to it.
                Assert.Equal(Path.Combine(TestHost.Folder(document), "Evdaren Imports", "scan", "scan.grb"), fragment.FullFilePath);
                Assert.Equal(3, fragment.GetFragmentDocument(true).GetAttributes().GetIntAttribute("fj-nodecount"));
                // The reference nodes copy VisibleInScene from the nodes of the fragment's
                // document, so this checks that the third imported node ends up hidden there.
                Assert.Equal(new[] { true, true, false }, fragment.Reference.Cast<ReferenceNode3D>().Select(x => x.VisibleInScene));
                Assert.Empty(TestHost.Nodes(document));
            }
            finally
            {
                plugin.Mode = FJPlugin.ImportMode.ToDocument;
            }
        }

        [Fact]
        public void ImportManager_PicksTheFileNamedLikeTheChosenOneAmongSeveral()
        {
            string folder = TestHost.NewFolder();
            string dwg = TestHost.WriteExport(folder);
            File.WriteAllText(Path.Combine(folder, "anders.xml"), "");
            File.WriteAllText(Path.Combine(folder, "anders.dwg"), "");

            // Among two XML and two DWG files, each file is paired with the one that has the same
            // base name, in both directions.
            Assert.Equal(Path.Combine(folder, "scan.xml"), FJImportManager.ValidateFileAndCreateParameters(dwg).XMLFile);
            Assert.Equal(dwg, FJImportManager.ValidateFileAndCreateParameters(Path.Combine(folder, "scan.xml")).DWGFile);
            File.Move(Path.Combine(folder, "scan.xml"), Path.Combine(folder, "zweites.xml"));
            // Once no XML carries the DWG's base name and two others lie in the folder, no
            // parameters are built and the result is null.
            Assert.Null(FJImportManager.ValidateFileAndCreateParameters(dwg));
        }

        [Fact]
        public void ImportParameters_DeleteOnlyATemporaryFolder()
        {
            string kept = TestHost.NewFolder(), temporary = TestHost.NewFolder();

            // The last argument marks the folder as temporary; only then does Dispose delete it.
            new FJImportParameters(kept, "scan.dwg", "scan.xml", true, false).Dispose();
            new FJImportParameters(temporary, "scan.dwg", "scan.xml", true, true).Dispose();

            Assert.True(Directory.Exists(kept));
            Assert.False(Directory.Exists(temporary));

            // Left undisposed with its folder already gone, the finalizer's delete fails; an exception would end the process.
            var orphan = new FJImportParameters(temporary, "scan.dwg", "scan.xml", true, true);
            // Invoke wraps any exception that leaves the finalizer in a TargetInvocationException,
            // so the test fails instead of crashing if the delete error escapes.
            typeof(FJImportParameters).GetMethod("Finalize", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(orphan, null);
        }
    }
}
