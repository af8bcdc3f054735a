/*
 * Plugs an EvdaRen export importer into the host CAD application. It registers an import command,
 * an import-dialog file filter and two floating panels, then routes a chosen .dwg or .zip either
 * straight into the current 3D document or into a new .grb file that is inserted as a 3D fragment.
 * Both paths need a saved target document. Both copy the export's files into a new working folder
 * next to it, show FJImportDialog, then run FJDefaultImporter and FJProcessor in separate change
 * blocks. When such a fragment is created, its node image data is copied onto the fragment as JSON
 * attributes. Selection changes push the selected imported object to the image and preview panels
 * held in static fields.
 */
using WELBETOR.Plugins.Intergration.EvdaRen.Importer;
using WELBETOR.Plugins.Intergration.EvdaRen.UI;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using TFlex;
using TFlex.Model;
using TFlex.Model.Model3D;
using TFlex.Model.Model3D.Geometry;

using System.Windows.Forms;
using WELBETOR.Plugins.Intergration.EvdaRen.Data;
using WELBETOR.Plugins.Intergration.EvdaRen.Processor;
using TFlex.Command;
using WELBETOR.Plugins.Intergration.EvdaRen.Commands;
using Newtonsoft.Json;

namespace WELBETOR.Plugins.Intergration.EvdaRen
{
	internal sealed class FJPlugin : Plugin
	{
		private const bool INSERT_INTO_RIBBON = false;

		/// <summary>
		/// Name of the shared subfolder beside the target document; fragment-mode imports create
		/// their working folders under it.
		/// </summary>
		private const string _fjAssemblyImportFolder = "Evdaren Imports";
		/// <summary>
		/// Template found through GetSystemFilePath and copied as the empty .grb that a
		/// fragment-mode import fills.
		/// </summary>
		private const string _importGRBTemplate = @"Template\3D-Modell.GRB";

		/// <summary>
		/// Pattern covering both extensions; the host import dialog uses it alone, and the plugin's
		/// own open dialog lists it first of three entries.
		/// </summary>
		private const string _filterExpressionAll = "Evdaren|*.dwg;*.zip";
		private const string _filterExpressionDWG = "Evdaren DWG|*.dwg";
		private const string _filterExpressionZIP = "Evdaren Zip|*.zip";
		private const string _filterDescription = "Evdaren Exportierte Datei.";

		private const string _errorCheckingFile = "Bei der Prüfung der gewählten Datei ist ein Fehler aufgetreten!";
		private const string _errorWorkingFolderCreation = "Arbeitsordner für den Import konnte nicht vorbereitet werden!";
		private const string _errorDocumentForImportCreation = "Arbeitsdokument für den Import konnte nicht vorbereitet werden!";

		private const string _filterGroup = "Evdaren";

		private const string RibbonTabIntegrationsId = "297861b7-6914-4216-9a86-d822e39f634d";

		/// <summary>
		/// Set by OnCreateTools and left null if window creation throws, because the catch there
		/// swallows the error.
		/// </summary>
		internal static PluginFloatingWindow FJMainPluginFloatingWindow;
		internal static PluginFloatingWindow FJPreviewFloatingWindow;
		/// <summary>
		/// These forms exist only after the host calls CreateFloatingWindowControl, so every use
		/// checks them for null first.
		/// </summary>
		internal static FJFloatingWindowForm FJImageWindow;
		internal static FJPreviewFloatingWindowForm FJPreviewWindow;

		internal enum ImportMode
		{
			ToFragment,
			ToDocument
		}

		internal ImportMode Mode { get; set; } = ImportMode.ToDocument;

		public FJPlugin(PluginFactory Factory) : base(Factory)
		{ }

		#region overload and features

		private RibbonGroup GetRibbonGroup()
		{
			return GetRibbonTab().AddGroup("EvdaRen");
		}

		private RibbonTab GetRibbonTab()
		{
			return new RibbonTab("Integration", new Guid(RibbonTabIntegrationsId), this);
		}

		#endregion

		protected override void OnInitialize()
		{
		    base.OnInitialize();

			RegisterObjectTypeIcon(1, ResourceLoader.LoadIcon("WELBETOR.Plugins.Intergration.EvdaRen", "Icons", "fj.ico"));
		}

		protected override void OnCreateTools()
		{
			// The import command is registered before the floating windows are created, so it is
			// in place even if window creation fails below.
			CommandParameters importCommandParameters = UICommandFactory.CreateImportCommand();
			RegisterCommand(CommandId.ImporFromExternal, importCommandParameters);
			InsertIntoRibbonBar();

			try
			{
				// The main panel is created visible, while the preview panel below starts hidden
				// and only gets an image through DisplayObject.
				PluginFloatingWindow fjWindow = CreateFloatingWindow((uint)PluginFloatingWindowID.FJWindow, "EvdaRen", FloatingWindowParameters.DefaultVisible);
				fjWindow.Visible = true;
				fjWindow.Caption = _filterGroup;
				fjWindow.Icon = ResourceLoader.LoadIcon("WELBETOR.Plugins.Intergration.EvdaRen", "Icons", "fj.ico");
				FJMainPluginFloatingWindow = fjWindow;

				PluginFloatingWindow fjPreviewWindow = CreateFloatingWindow((uint)PluginFloatingWindowID.FJPreviewWindow, "EvdaRen Vorschau", FloatingWindowParameters.None);
				fjPreviewWindow.Visible = false;
				fjPreviewWindow.Caption = "Evdaren Vorschau";
				fjPreviewWindow.Icon = ResourceLoader.LoadIcon("WELBETOR.Plugins.Intergration.EvdaRen", "Icons", "fj.ico");
				FJPreviewFloatingWindow = fjPreviewWindow;
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Called by the host for each floating window id; returns the matching new form and stores
		/// it in its static field, or null and false for an unknown id or a failing constructor.
		/// </summary>
		protected override bool CreateFloatingWindowControl(uint id, out PropertiesWindowFormBase control)
		{
			try
			{
				if (id == (uint)PluginFloatingWindowID.FJWindow)
				{
					FJPlugin.FJImageWindow = new FJFloatingWindowForm();
					control = FJPlugin.FJImageWindow;
					return true;
				}
				else if (id == (uint)PluginFloatingWindowID.FJPreviewWindow)
				{
					FJPlugin.FJPreviewWindow = new FJPreviewFloatingWindowForm();
					control = FJPlugin.FJPreviewWindow;
					return true;
				}
			}
			catch (Exception)
			{
			}

			control = null;
			return false;
		}

		protected override void ShowingImportDialogEventHandler(ShowingImportExportDialogEventArgs args)
		{
			// A single filter entry under one id, so ImportDialogShownEventHandler handles both
			// .dwg and .zip through the same ImportAll branch.
			args.AddFilter(_filterExpressionAll, (uint)FilterId.ImportAll, _filterDescription, _filterGroup);
		}

		protected override void ImportDialogShownEventHandler(ImportExportDialogShownEventArgs args)
		{
			if (args.FilterId == (uint)FilterId.ImportAll)
			{
				ImportFromEvdaRen(args.Document, args.FilePath);   
			}
		}

		protected override void OnUpdateCommand(CommandUI command)
		{
			base.OnUpdateCommand(command);

			if (command.ID == (uint)CommandId.ImporFromExternal)
			{
				// The command needs an active 3D view, whereas the image panel is enabled whenever
				// any document exists, whatever its view.
				command.Enable(command.Document != null && command.Document.ActiveView is View3D);
				if (FJPlugin.FJImageWindow != null)
				{
					FJPlugin.FJImageWindow.IsEnabled = command.Document != null;
				}
			}
		}

		protected override void OnCommand(CommandEventArgs args)
		{
			base.OnCommand(args);

			if (args.CommandID == (uint)CommandId.ImporFromExternal)
			{
				// A cancelled dialog returns an empty string, which skips the import.
				string file = FJPlugin.ShowImportFromEvdaRenDialog();
				if (!String.IsNullOrWhiteSpace(file))
				{
					ImportFromEvdaRen(args.Document, file);
				}
			}
		}

		protected override void DocumentOpenEventHandler(DocumentEventArgs args)
		{
			base.DocumentOpenEventHandler(args);
			args.Document.AttachPlugin(this);
		}

		protected override void ClosingDocumentEventHandler(DocumentEventArgs args)
		{
			base.ClosingDocumentEventHandler(args);
			// Any closing document clears the image panel and the preview image, not only the
			// document currently shown.
			if (FJPlugin.FJImageWindow != null)
			{
				FJPlugin.FJImageWindow.closeDocument();
			}
			if (FJPlugin.FJPreviewWindow != null)
			{
				FJPlugin.FJPreviewWindow.ImageFile = null;
			}
		}

		protected override void ObjectCreatedEventHandler(ObjectEventArgs args)
		{
			// Only 3D fragments whose source document has the integer attribute
			// FRAGMENT_ATTRIBUTE_KEY equal to 1 count as EvdaRen imports; a null fragment document
			// or a missing attribute leaves isFJFragm unequal to 1.
			if (args.Object.GroupType == TFlex.Model.Model3D.GroupType.Fragment3D)
			{
				Fragment3D fragment3D = args.Object as Fragment3D;
				Document fragmentDocument = fragment3D.GetFragmentDocument(true);
				var attr = fragmentDocument?.GetAttributes();
				int? isFJFragm = attr?.GetIntAttribute(FJImportedObject.FRAGMENT_ATTRIBUTE_KEY);
				if (isFJFragm == 1)
				{
					// The tagging in OnFJFragmentInserted runs in its own change block, and
					// MergeTwoTailUndoBlocks is called only when that block reports Done.
					if (OnFJFragmentInserted(fragment3D, fragmentDocument) == TFlex.Model.ChangesResult.Done)
					{
						args.Document.MergeTwoTailUndoBlocks();
					}
				}
			}
			// The base handler runs after the tagging, whether or not the object was an EvdaRen
			// fragment.
			base.ObjectCreatedEventHandler(args);
		}

		public static string ShowImportFromEvdaRenDialog()
		{
			using (var d = new OpenFileDialog())
			{
				// Yields three filter entries: both extensions, DWG only, ZIP only.
				d.Filter = _filterExpressionAll + $"|{_filterExpressionDWG}|{_filterExpressionZIP}";
				d.Title = "Mit Evdaren exportierte Datei wählen";

				if (d.ShowDialog() == DialogResult.OK)
				{
					return d.FileName;
				}

				// An empty string rather than null signals cancel, and callers test for it with
				// IsNullOrWhiteSpace.
				return "";
			}
		}

		/// <summary>
		/// Only DiagnosticMessageException is caught here, and other exceptions reach the host; the
		/// wait cursor is ended on every path.
		/// </summary>
		internal void ImportFromEvdaRen(Document targetDoc, string selectedFile)
		{
			try
			{
				// Started inside try so that finally pairs it with EndWaitCursor; the fragment
				// path also ends the cursor itself before inserting the fragment.
				TFlex.Application.ActiveMainWindow.StartWaitCursor();

				// PrepareDirectory builds working folders from the document's own folder, so a
				// document with no FilePath is rejected before anything is created on disk.
				if (string.IsNullOrWhiteSpace(targetDoc.FilePath))
				{
					throw new DiagnosticMessageException("Das Dokument muss zuerst gespeichert werden!");
				}

				switch (Mode)
				{
					case ImportMode.ToFragment:
						ImportFromEvdaRenToFragment(targetDoc, selectedFile);
						break;
					case ImportMode.ToDocument:
						ImportFromEvdaRenToDocument(targetDoc, selectedFile);
						break;
				}
			}
			catch (DiagnosticMessageException ex)
			{
				ex.ShowMessage(targetDoc);
			}
			finally
			{
				TFlex.Application.ActiveMainWindow.EndWaitCursor();
			}
		}

		/// <summary>
		/// Returns only the last folder name of a path, or of the file's folder when the path names
		/// an existing file; for example, C:\Work\Plan_1\ is trimmed to C:\Work\Plan_1 and yields
		/// Plan_1.
		/// </summary>
		private static string GetLastDirectory(string path)
		{
			if (string.IsNullOrWhiteSpace(path))
				return null;

			if (File.Exists(path))
				path = Path.GetDirectoryName(path);

			path = path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

			var dInfo = new DirectoryInfo(path);
			return dInfo.Name;
		}

		private bool ImportFromDWG(Document targetDoc, string selectedFile, string preparedDirectory)
		{
			// The working folder's own name is passed to FJProcessor as the import root folder.
			string importRootFolder = GetLastDirectory(preparedDirectory);

			// A null or invalid result stops the import with a message before any files are
			// copied.
			FJImportParameters parameters = FJImportManager.ValidateFileAndCreateParameters(selectedFile);

			if (parameters == null || !parameters.IsValid())
			{
				throw new DiagnosticMessageException("Datei kann nicht gefunden werden." +
					"Bitte stellen Sie sicher, dass die XML Datei als auch die DWG Datei vorhanden sind!");
			}

			// From here on, everything reads the copies in the working folder; the parameters for
			// the user's original location are disposed at once.
			FJImportParameters preparedDirParameters = CopyImportFilesIntoPreparedDirectory(preparedDirectory, parameters);
			parameters.Dispose(); //original param

			// A missing or unreadable settings file gives default settings, so the dialog still
			// opens.
			FJSettings settings = LoadDefaultSettings();
			settings.ImportParameters = preparedDirParameters;

			var importDialog = new FJImportDialog(settings);
			// Cancelling leaves the document untouched and returns false. Confirming passes the
			// edited settings to the processor, while the importer still uses the working-folder
			// parameters.
			if (importDialog.ShowDialog(out var updatedSettings))
			{
				// Import and processing use two change blocks. The import is committed first, so a
				// processing failure cancels only the processing block.
				targetDoc.BeginChanges("Import");

				var importer = new FJDefaultImporter();
				var importResult = importer.Import(preparedDirParameters, targetDoc);
				if (importResult.Success)
				{
					targetDoc.EndChanges(true, true);

					try
					{
						targetDoc.BeginChanges("Processing");
						var processor = new FJProcessor(updatedSettings);
						processor.Process(importResult, importRootFolder);
						targetDoc.EndChanges();
						return true;
					}
					catch (Exception ex)
					{
						// Processing errors of any type are caught here, shown, and reported as
						// false; errors raised before this point propagate to the caller.
						targetDoc.CancelChanges();
						ex.ShowMessage();
					}
				}
				else
				{
					// A failed import cancels its change block and returns false without showing a
					// message here.
					targetDoc.CancelChanges();
				}
			}

			return false;
		}

		private void ImportFromEvdaRenToFragment(Document targetDoc, string selectedFile)
		{
			// Strips the extension by text replacement, so Plan.dwg gives Plan; that base name
			// names both the working folder and the .grb file.
			FileInfo fileInfo =  new FileInfo(selectedFile);
			string dwgFile = fileInfo?.Name.Replace(fileInfo?.Extension, "");

			if (string.IsNullOrWhiteSpace(dwgFile))
			{
				throw new DiagnosticMessageException(_errorCheckingFile);
			}

			// Fragment imports share the Evdaren Imports folder beside the target document, with
			// one subfolder per import.
			string targetDir = PrepareDirectory(targetDoc, dwgFile, true, out var dirIndex);
			if (string.IsNullOrWhiteSpace(targetDir) || !Directory.Exists(targetDir))
			{
				throw new DiagnosticMessageException(_errorWorkingFolderCreation);
			}

			// When a folder of that name already existed, the .grb gets the same numeric suffix as
			// its new folder, e.g. Plan_2\Plan_2.grb.
			if(dirIndex >= 0)
			{
				dwgFile = $"{dwgFile}_{dirIndex}";
			}

			string fragmentTargetDoc = PrepareTargetDocument(targetDir, dwgFile);
			if (string.IsNullOrWhiteSpace(fragmentTargetDoc) || !File.Exists(fragmentTargetDoc))
			{
				throw new DiagnosticMessageException(_errorDocumentForImportCreation);
			}

			// The copied template is opened as a separate document, and the import goes into it
			// instead of the target document.
			Document fragmentTargetDocumnet = TFlex.Application.OpenDocument(fragmentTargetDoc, false);
			
			bool importSuccess;
			// Any exception closes the opened .grb before being rethrown, so ImportFromEvdaRen can
			// still show DiagnosticMessageExceptions; the copied folder and files stay on disk.
			try
			{
				importSuccess = ImportFromDWG(fragmentTargetDocumnet, selectedFile, targetDir);
			}
			catch (Exception)
			{
				fragmentTargetDocumnet.Close();
				throw;
			}
			// The .grb is saved and closed before it is inserted by path, so the fragment is built
			// from the finished file.
			if (importSuccess)
			{
				fragmentTargetDocumnet.Save();
				fragmentTargetDocumnet.Close();
				TFlex.Application.ActiveMainWindow.EndWaitCursor();

				targetDoc.InsertFragment(fragmentTargetDoc);
			}
			else
			{
				// On cancel or failure the unsaved .grb is closed and nothing is inserted; its
				// folder and file remain.
				fragmentTargetDocumnet.Close();
			}
		}

		private void ImportFromEvdaRenToDocument(Document targetDoc, string selectedFile)
		{
			FileInfo fileInfo = new FileInfo(selectedFile);
			string dwgFile = fileInfo?.Name.Replace(fileInfo?.Extension, "");

			if (string.IsNullOrWhiteSpace(dwgFile))
			{
				throw new DiagnosticMessageException(_errorCheckingFile);
			}

			// Document mode creates the working folder directly beside the target document and
			// does not use the returned index, since no file is named after it.
			string targetDir = PrepareDirectory(targetDoc, dwgFile, false, out var dirIndex);
			if (string.IsNullOrWhiteSpace(targetDir) || !Directory.Exists(targetDir))
			{
				throw new DiagnosticMessageException(_errorWorkingFolderCreation);
			}

			// The boolean result is not used in this mode.
			ImportFromDWG(targetDoc, selectedFile, targetDir);
		}

		private string PrepareTargetDocument(string targetDirectory, string pureFileName)
		{
			// File.Copy without overwrite throws if the target exists; the folder was just created
			// by PrepareDirectory, so normally it does not.
			string targetDocument = Path.Combine(targetDirectory, pureFileName + ".grb"); 
			string importSource = TFlex.Application.GetSystemFilePath(_importGRBTemplate, true);

			File.Copy(importSource, targetDocument);

			return targetDocument;
		}

		/// <summary>
		/// Creates a new working folder named after the file and returns its full path.
		/// directoryIndex is -1 when no folder of that name existed, otherwise it is the suffix
		/// used.
		/// </summary>
		private string PrepareDirectory(Document targetDoc, string pureFileName, bool storeInCommonImportFolder, out int directoryIndex)
		{
			FileInfo fi = new FileInfo(targetDoc.FilePath);

			DirectoryInfo targetDir = fi.Directory;
			if (storeInCommonImportFolder)
			{
				// GetDirectories with a plain name returns at most that one folder; the folder is
				// created when missing.
				targetDir = fi.Directory.GetDirectories(_fjAssemblyImportFolder)?.FirstOrDefault();

				if (targetDir == null)
				{
					targetDir = fi.Directory.CreateSubdirectory(_fjAssemblyImportFolder);
				}
			}

			// The wildcard also matches longer names that only start with the base name.
			var dirsByFileName = targetDir.GetDirectories(pureFileName + "*");
			if(dirsByFileName.Length == 0)
			{
				directoryIndex = -1;
				return targetDir.CreateSubdirectory(pureFileName)?.FullName;
			}
			else
			{
				//validate existing names
				char[] validChars = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
				// Takes the trailing digits of each match's full path, or -1 when there are none
				// or they overflow an int, and uses the maximum plus one. For example, Plan and
				// Plan_2 give -1 and 2, so Plan_3 is created; Plan alone gives Plan_0. A matched
				// name that itself ends in digits also counts.
				directoryIndex = dirsByFileName.Select(x => {
					string result = "";
					for (int i = x.FullName.Length - 1; i >= 0; i--)
					{
						if (!validChars.Contains(x.FullName[i]))
						{
							break;
						}

						result = result.Insert(0, x.FullName[i].ToString());
					}

					if(!string.IsNullOrWhiteSpace(result) && int.TryParse(result, out var resultInt))
					{
						return resultInt;
					}

					return -1;
				}).Max() + 1;

				return targetDir.CreateSubdirectory($"{pureFileName}_{directoryIndex}")?.FullName;
			}
		}

		/// <summary>
		/// Mirrors the original export folder into the working folder, keeping relative subpaths,
		/// and returns parameters whose DWG and XML paths are rebased onto it by file name.
		/// </summary>
		private FJImportParameters CopyImportFilesIntoPreparedDirectory(string preparedDirectory, FJImportParameters originalParameters)
		{
			var prepdDirectoryParameters = new FJImportParameters(preparedDirectory, Path.Combine(preparedDirectory, new FileInfo(originalParameters.DWGFile).Name), Path.Combine(preparedDirectory, new FileInfo(originalParameters.XMLFile).Name), true, false);

			var originalDir = new DirectoryInfo(originalParameters.Folder);
			foreach (var file in originalDir.GetFiles("*.*", SearchOption.AllDirectories))
			{
				string copySource = file.FullName;
				// The relative path is what remains after removing the source folder's full path;
				// one leading separator is then dropped, because Path.Combine returns a rooted
				// second argument unchanged.
				string copyTarget = copySource.Replace(originalDir.FullName, "");

				if (copyTarget.StartsWith(Path.DirectorySeparatorChar.ToString()) || copyTarget.StartsWith(Path.AltDirectorySeparatorChar.ToString()))
				{
					if (copyTarget.Length > 1)
						copyTarget = copyTarget.Substring(1);
				}

				var targetPath = Path.Combine(preparedDirectory, copyTarget);
				FileInfo targetFile = new FileInfo(targetPath);

				if (!targetFile.Directory.Exists)
					targetFile.Directory.Create();

				// Without overwrite, a file already present at the target throws an IOException.
				File.Copy(copySource, targetPath);
			}

			return prepdDirectoryParameters;
		}

		internal FJSettings LoadDefaultSettings()
		{
			// The settings file is looked for next to the assembly that contains FJImportManager,
			// under the fixed name fj_importsettings.json.
			var loadPath = new FileInfo(typeof(FJImportManager).Assembly.Location).DirectoryName;
			var finalFile = Path.Combine(loadPath, "fj_importsettings.json");
			return FJSettings.LoadFromJsonFile(finalFile);
		}

		private ChangesResult OnFJFragmentInserted(Fragment3D fragment, Document fragmentDocument)
		{
			// Opens its own change block; the caller merges undo blocks only when EndChanges below
			// reports Done.
			fragment.Document.BeginChanges("apply fragment attribute");
			fragment.GetAttributes().SetIntAttribute(FJImportedObject.FRAGMENT_ATTRIBUTE_KEY, 1);
			fragment.AttributesFromSource = true;

			var fragDocAttr = fragmentDocument.GetAttributes();
			// The fragment document lists its nodes as fj-nodecount plus text attributes
			// fj-nodename-0 up to count minus one; a count of 2 reads fj-nodename-0 and
			// fj-nodename-1.
			var nodeCount = fragDocAttr.GetIntAttribute("fj-nodecount");
			if (nodeCount > 0)
			{
				References fragmentReferences = fragment.Reference;
				for (int i = 0; i < nodeCount; i++)
				{
					string key = string.Format("fj-nodename-{0}", i);
					string nodeName = fragDocAttr.GetTextAttribute(key);

					if (!string.IsNullOrWhiteSpace(nodeName))
					{
						// An entry is copied only when the node exists in the fragment document
						// and a reference of the same name exists on the fragment.
						var node = fragmentDocument.GetObjectByName(nodeName) as Node3D;

						ReferenceNode3D linkToNode = fragmentReferences.FindByName(nodeName) as ReferenceNode3D;
						if (linkToNode != null && node != null)
						{
							var targetPath = node.GetAttributes().GetTextAttribute("fj-image-path");
							var nodeType = node.GetAttributes().GetTextAttribute("fj-image-type");

							// Skipped only when both image path and type are blank; one non-blank
							// value is enough to store the entry.
							if (!(string.IsNullOrWhiteSpace(targetPath) && string.IsNullOrWhiteSpace(nodeType)))
							{
								var nodeAttribute = new FragmentNodeAttribute()
								{
									ImagePath = targetPath,
									Type = nodeType,
								};

								//store attributes in master fragment
								fragment.GetAttributes().SetTextAttribute(linkToNode.Name, JsonConvert.SerializeObject(nodeAttribute));
							}
						}
					}
				}
			}
			
			// Changes are applied before the imported object is built from the fragment, so the
			// attributes written above are in place when FromObject reads it.
			fragment.Document.ApplyChanges(true);

			fragment.Separated = true;
			var importedObject = FJImportedObjectFactory.FromObject(fragment);
			importedObject.ChangeVisibilityForUnlinkedNodes(false);

			return fragment.Document.EndChanges();
		}

		protected override void SelectionChangedEventHandler(DocumentEventArgs args)
		{
			base.SelectionChangedEventHandler(args);

			// Picks one object: the first selected EvdaRen import, otherwise the first selected
			// reference node whose owner is one. With neither, the panels keep what they showed.
			var selectedObjects = args.Document.Selection.GetAllObjects();

			var firstSelectedRelevantObject = selectedObjects.FirstOrDefault(x => FJImportedObjectFactory.IsFJImportedObject(x));

			if (firstSelectedRelevantObject == null)
			{
				firstSelectedRelevantObject = selectedObjects.Where(x => x is ReferenceNode3D).Cast<ReferenceNode3D>().FirstOrDefault(x => FJImportedObjectFactory.IsFJImportedObject(x.Owner));
			}

			if (firstSelectedRelevantObject != null)
			{
				DisplayObject(firstSelectedRelevantObject);
			}
		}

		/// <summary>
		/// Handles three object kinds, each parsed with its own factory method. A failed parse
		/// clears the preview image but leaves the image panel as it was; any other object type
		/// changes nothing.
		/// </summary>
		private void DisplayObject(ModelObject obj)
		{
			if (obj is ReferenceNode3D node)
			{
				var owner = node.Owner as Fragment3D;
				if (owner == null)
				{
					return;
				}

				if (FJImportedObjectFactory.TryParseFragmentAsFJImportedObject(owner, out var fj))
				{
					// Either panel may be missing when the host has not created it or creation
					// failed; only the existing ones are updated.
					FJImageWindow?.DisplaySelectedObject(fj, obj);
					if (FJPlugin.FJPreviewWindow != null)
						FJPlugin.FJPreviewWindow.ImageFile = fj?.GetImageNodeLink(obj)?.GetImagePath();
				}
				else if (FJPlugin.FJPreviewWindow != null)
				{
					FJPlugin.FJPreviewWindow.ImageFile = null;
				}
			}
			else if (obj is Fragment3D fragment)
			{
				if (FJImportedObjectFactory.TryParseFragmentAsFJImportedObject(fragment, out var fj))
				{
					FJImageWindow?.DisplaySelectedObject(fj, obj);
					if (FJPlugin.FJPreviewWindow != null)
						FJPlugin.FJPreviewWindow.ImageFile = fj?.GetImageNodeLink(obj)?.GetImagePath();
				}
				else if (FJPlugin.FJPreviewWindow != null)
				{
					FJPlugin.FJPreviewWindow.ImageFile = null;
				}
			}
			else if (obj is Node3D nodeObj)
			{
				if (FJImportedObjectFactory.TryParseObjectAsFJImported(obj, out var fj))
				{
					FJImageWindow?.DisplaySelectedObject(fj, obj);
					if (FJPlugin.FJPreviewWindow != null)
						FJPlugin.FJPreviewWindow.ImageFile = fj?.GetImageNodeLink(obj)?.GetImagePath();
				}
				else if (FJPlugin.FJPreviewWindow != null)
				{
					FJPlugin.FJPreviewWindow.ImageFile = null;
				}
			}
		}

		private void InsertIntoRibbonBar()
		{
		}
		
		protected override void AfterUndoActionEventHandler(DocumentEventArgs args)
		{
			base.AfterUndoActionEventHandler(args);
		}
	}
}
