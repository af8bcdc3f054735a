/*
 * Drives a floating TFlex window that shows the images linked to nodes of an imported object and
 * lets the user choose which of those nodes are visible in the 3D scene. The class wraps a
 * ControlsWindowForm whose top control shows one image. An image-list model keeps one item per
 * image node link, with the node id in Data. The toolbar buttons read the node ids of the selected
 * items and pass them to the selected import to change node visibility. They then refresh each
 * item's IsVisibleInScene flag and clear the selection. Setting SelectedObject rebuilds the mark
 * manager and syncs the linked-nodes checkbox, and highlight and selection changes go through that
 * manager and its UpdateStyles on the document.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using WELBETOR.Plugins.Intergration.EvdaRen.Data;
using WELBETOR.Plugins.Intergration.EvdaRen.UI.WPF;
using TFlex;
using TFlex.Command;
using TFlex.Dialogs;
using TFlex.Model;
using TFlex.Model.Model3D;
using TFlex.Model.Model3D.Geometry;

namespace WELBETOR.Plugins.Intergration.EvdaRen.UI
{
	internal partial class FJFloatingWindowForm : PropertyChangedBase
	{
		/// <summary>
		/// Expander list built by CreateListView. Every use checks it for null, so the window also
		/// works with only the top image control.
		/// </summary>
		private BaseControl _listView;

		private ControlsWindowForm _form;

		private FJNativeImageControl _imgControl;

		private IFJImportedObject _selectedObject;

		private BaseControl _toolbarGrid;

		/// <summary>
		/// When checked, nodes without a linked image are hidden; UpdateShowOnlyLinkedNodeState
		/// applies this to the document.
		/// </summary>
		private ToggleControl _checkboxOnlyLinkedNodes;

		/// <summary>
		/// Selects and highlights nodes in the document. It is null until the first SelectedObject
		/// change, and each change disposes the old manager and creates a new one.
		/// </summary>
		private ObjectMarkManager _manager;

		/// <summary>
		/// Holds one item per image node link of the selected import. Each item's Data holds the
		/// node id as a uint, which the handlers filter and cast back to build node-id lists.
		/// </summary>
		private ImageArrayDataModel _imageArrayModel = new ImageArrayDataModel();

		private ObjectSelectControl _selectedObjectControl;

		private bool _isEnabled = true;

		/// <summary>
		/// Cleared while OnSelectedObjectChanged sets the checkbox from the scene state, so that
		/// setting the box there does not write visibility back to the document.
		/// </summary>
		private bool _listenToCheckedChanged = true;

		private const bool ShowListView = false;

		public bool IsEnabled
		{
			get
			{
				return _isEnabled;
			}
			set
			{
				SetProperty(ref _isEnabled, value, "IsEnabled");
			}
		}

		public string Caption
		{
			get
			{
				if (_form == null)
				{
					return "";
				}
				return _form.Caption;
			}
			set
			{
				if (_form != null)
				{
					_form.Caption = value;
				}
			}
		}

		public IFJImportedObject SelectedObject
		{
			get
			{
				return _selectedObject;
			}
			set
			{
				// The equality given to SetProperty compares ObjectId, so two wrappers of the same
				// import count as equal, and two nulls also count as equal.
				SetProperty(ref _selectedObject, value, p => p.oldValue?.ObjectId == p.newValue?.ObjectId, "SelectedObject");
			}
		}

		public FJFloatingWindowForm()
		{
			_form = new ControlsWindowForm();
			_form.Caption = "EvdaRen Integration";
			_form.Controls.Add(CreateTopView());
			// SelectedObject is still null here, so IsObjectValid is never reached and no document
			// is touched.
			UpdateShowOnlyLinkedNodeState();
		}

		private void _imageArray_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Mirrors the list selection into the mark manager. All marks are cleared first and
			// each selected node id is selected again, so nodes dropped from the selection lose
			// their mark.
			if (e.PropertyName == "SelectedItems")
			{
				if (SelectedObject?.Document == null)
				{
					return;
				}
				IEnumerable<uint> selectedNodeIds = _imageArrayModel.SelectedItems.Select(x => x.Data)
													.Where(x => x is uint)
													.Cast<uint>();
				_manager.DeselectAll();
				foreach (uint item in selectedNodeIds)
				{
					_manager.Select(item, false);
				}
				_manager.UpdateStyles(SelectedObject?.Document);
				// Only the most recently clicked item is shown, and only while it is still
				// selected, so deselecting an item does not bring up its image.
				if (_imageArrayModel.LastSelectedItem != null && _imageArrayModel.LastSelectedItem.IsSelected)
				{
					DisplayTopImage(_imageArrayModel.LastSelectedItem.ImagePath);
				}
			}
		}

		private BaseControl CreateTopView()
		{
			_imgControl = new FJNativeImageControl();
			_imgControl.ImageFile = null;
			// The top control starts empty; its Loaded handler opens and shows the list expander
			// if one exists.
			_imgControl.Loaded += _imgControl_Loaded;
			return _imgControl;
		}

		private void _imgControl_Loaded(object sender, EventArgs e)
		{
			if (_listView != null)
			{
				ExpanderControl expanderControl = _listView as ExpanderControl;
				if (expanderControl != null)
				{
					expanderControl.IsExpanded = true;
				}
				_listView.IsVisible = true;
			}
		}

		private BaseControl CreateListView()
		{
			// Builds a collapsed expander with the toolbar grid above a WPF image preview hosted
			// through NativeControl. Both work on the same _imageArrayModel, so the toolbar acts
			// on the items selected in the preview.
			ExpanderControl expanderControl = new ExpanderControl("expander_list");
			expanderControl.Label = "";
			expanderControl.HeaderText = "Alle Bilder";
			ImageArrayPreview preview = new ImageArrayPreview
			{
				MaxHeight = 300.0,
				DataContext = _imageArrayModel,
				HorizontalAlignment = System.Windows.HorizontalAlignment.Left
			};
			preview.HightlightedItemChanged += PreviewControl_HightlightedItemChanged;
			NativeControl control = new NativeControl("list_array_native", new WPFWindow(preview));
			_toolbarGrid = CreateToolBarGrid();
			expanderControl.MaxHeight = 400.0;
			expanderControl.Children.Add(_toolbarGrid);
			expanderControl.Children.Add(control);
			expanderControl.IsExpanded = false;
			return expanderControl;
		}

		private void PreviewControl_HightlightedItemChanged(object sender, EventArgs e)
		{
			try
			{
				// All highlights are cleared first so that at most one node stays highlighted, and
				// moving off every item leaves none.
				_manager.DeHighlightAll();
				if (sender != null)
				{
					ImageArrayPreview imageArrayPreview = sender as ImageArrayPreview;
					if (imageArrayPreview != null && imageArrayPreview.HighlightedItem != null)
					{
						DisplayImage(imageArrayPreview.HighlightedItem.ImagePath);
						// The node is highlighted only if its id resolves in the import's document
						// to an Object3D; otherwise only the image is shown.
						if (imageArrayPreview.HighlightedItem.Data is uint nodeId && SelectedObject?.Document.GetObjectById((ObjectId)nodeId) is Object3D object3D)
						{
							_manager.Highlight(object3D, true);
						}
					}
				}
				// Styles are refreshed even when nothing new is highlighted, so that the clearing
				// above reaches the view.
				if (SelectedObject?.Document != null)
				{
					_manager.UpdateStyles(SelectedObject?.Document);
				}
			}
			catch
			{
			}
		}

		private void DisplayImage(string imagePath)
		{
			// The image goes to the plugin's separate preview window, not to the top control; with
			// no preview window this does nothing.
			if (FJPlugin.FJPreviewWindow != null)
			{
				FJPlugin.FJPreviewWindow.ImageFile = imagePath;
			}
		}

		private BaseControl CreateToolBarGrid()
		{
			// Three rows over three columns. The object field spans row 0, the button groups sit
			// left and right in row 1 with the stretching middle column between them, and the
			// checkbox spans row 2.
			GridControl gridControl = new GridControl("toolbar_grid", 3, 3);
			gridControl.WidthRatios[0] = GridControl.AutoRatioValue;
			gridControl.WidthRatios[1] = 1.0;
			gridControl.WidthRatios[2] = GridControl.AutoRatioValue;
			ButtonControl btnOnlySelected = new ButtonControl("btnOnlySelected", "");
			btnOnlySelected.Icon = new Icon(ResourceLoader.LoadIcon("WELBETOR.Plugins.Intergration.EvdaRen", "Icons", "preview_eye.ico"));
			btnOnlySelected.HintText = "nur Gewählte anzeigen";
			btnOnlySelected.ExtendedHintText = "Zeight NUR die gewählten Knoten an! Blendet alle anderen aus!";
			ButtonControl btnAddSelected = new ButtonControl("btnAddSelected", "");
			btnAddSelected.Icon = new Icon(ResourceLoader.LoadIcon("WELBETOR.Plugins.Intergration.EvdaRen", "Icons", "preview_eye_add.ico"));
			btnAddSelected.HintText = "Gewählte anzeigen";
			btnAddSelected.ExtendedHintText = "Macht die gewählten Knoten sichtbar! Blendet die bereits sichtbaren Knoten nicht aus!";
			ButtonControl btnRemoveSelected = new ButtonControl("btnRemoveSelected", "");
			btnRemoveSelected.Icon = new Icon(ResourceLoader.LoadIcon("WELBETOR.Plugins.Intergration.EvdaRen", "Icons", "preview_eye_remove.ico"));
			btnRemoveSelected.HintText = "Gewählte verbergen";
			btnRemoveSelected.ExtendedHintText = "Macht die gewählten Knoten unsichtbar!";
			ButtonControl btnDisplayAll = new ButtonControl("btnDisplayAll", "");
			btnDisplayAll.Icon = new Icon(ResourceLoader.LoadIcon("WELBETOR.Plugins.Intergration.EvdaRen", "Icons", "preview_eye_gh.ico"));
			btnDisplayAll.HintText = "Alle anzeigen";
			ButtonControl btnDisplayPreview = new ButtonControl("btnDisplayGrid", "");
			btnDisplayPreview.Icon = new Icon(ResourceLoader.LoadIcon("WELBETOR.Plugins.Intergration.EvdaRen", "Icons", "preview_eye_win.ico"));
			btnDisplayPreview.HintText = "Vergrösserte Vorschau";
			ButtonControl btnZoomToCurrentSelected = new ButtonControl("btnZoomToCurrentSelected", "");
			btnZoomToCurrentSelected.Icon = new Icon(ResourceLoader.LoadIcon("WELBETOR.Plugins.Intergration.EvdaRen", "Icons", "preview.ico"));
			btnZoomToCurrentSelected.HintText = "zu den gewählten Knoten zoomen";
			ButtonControl btnZoomToSelectedObject = new ButtonControl("btnZoomToSelectedObject", "");
			btnZoomToSelectedObject.Icon = new Icon(ResourceLoader.LoadIcon("WELBETOR.Plugins.Intergration.EvdaRen", "Icons", "preview_body.ico"));
			btnZoomToSelectedObject.HintText = "zu gesamten Import zoomen";
			_selectedObjectControl = new ObjectSelectControl("txtSelectedObjectsName");
			_selectedObjectControl.Label = "Gewähltes Object";
			_selectedObjectControl.LabelPosition = LabelPosition.Above;
			_selectedObjectControl.IsReadOnly = true;
			_selectedObjectControl.PlaceholderText = "Bitte Objekt wählen";
			_selectedObjectControl.AllowUserClear = ToolVisibility.Disabled;
			_selectedObjectControl.AllowUserAdd = ToolVisibility.Disabled;
			_selectedObjectControl.AllowUserRemove = ToolVisibility.Disabled;
			_selectedObjectControl.Mode = ObjectSelectControlMode.SpecificObject;
			_selectedObjectControl.GotFocus += _selectedObjectControl_GotFocus;
			_checkboxOnlyLinkedNodes = new ToggleControl("only_linkes_nodes", "Nur Knoten mit Bild", ToggleControlType.CheckButtonAsCheckBox);
			_checkboxOnlyLinkedNodes.LabelPosition = LabelPosition.Above;
			_checkboxOnlyLinkedNodes.HintText = "wenn aktiviert, werden nur die Knoten angezeigt, die auch ein Bild verlinkt haben";
			_checkboxOnlyLinkedNodes.CheckState = CheckState.Unchecked;
			_checkboxOnlyLinkedNodes.CheckedChanged += CheckBoxOnlyLinkedNodes_CheckedChanged;
			GridControl rightButtons = new GridControl("right_buttons", 1, 2);
			rightButtons.SetControl(0, 0, btnDisplayPreview);
			rightButtons.SetControl(0, 1, btnDisplayAll);
			GridControl leftButtons = new GridControl("left_buttons", 1, 4);
			leftButtons.SetControl(0, 0, btnOnlySelected);
			leftButtons.SetControl(0, 1, btnAddSelected);
			leftButtons.SetControl(0, 2, btnRemoveSelected);
			leftButtons.SetControl(0, 3, btnZoomToCurrentSelected);
			gridControl.SetControl(0, 0, _selectedObjectControl);
			gridControl.SetColumnSpan(0, 0, 3);
			gridControl.SetControl(1, 0, leftButtons);
			gridControl.SetControl(1, 2, rightButtons);
			gridControl.SetControl(2, 0, _checkboxOnlyLinkedNodes);
			gridControl.SetColumnSpan(2, 0, 3);
			btnOnlySelected.Clicked += BtnDisplayOnlySelected_Clicked;
			btnDisplayAll.Clicked += BtnDisplayAll_Clicked;
			btnZoomToCurrentSelected.Clicked += BtnZoomToCurrentSelected_Clicked;
			btnAddSelected.Clicked += BtnDisplayAddSelected_Clicked;
			btnRemoveSelected.Clicked += BtnDisplayRemoveSelected_Clicked;
			btnDisplayPreview.Clicked += BtnDisplayPreviewwin_Clicked;
			btnZoomToSelectedObject.Clicked += BtnZoomToSelectedObject_Clicked;
			return gridControl;
		}

		private void _selectedObjectControl_GotFocus(object sender, BaseEventArgs e)
		{
			// Focusing the read-only object field zooms the 3D view to the whole import; the zoom
			// handler ignores its arguments, so nulls are passed.
			BtnZoomToSelectedObject_Clicked(null, null);
		}

		private void BtnDisplayRemoveSelected_Clicked(object sender, BaseEventArgs e)
		{
			IEnumerable<uint> nodeIds = _imageArrayModel.SelectedItems.Select(x => x.Data)
										.Where(x => x is uint)
										.Cast<uint>();
			SelectedObject?.ChangeNodeVibility(nodeIds, false, false);
			// After each visibility change, the items' IsVisibleInScene flags are recomputed from
			// the scene. The selection is then cleared so the next action starts from an empty
			// set.
			updateVisibility();
			DeselectAllImages();
		}

		private void BtnZoomToCurrentSelected_Clicked(object sender, BaseEventArgs e)
		{
			// Nothing happens unless the active view is a 3D view.
			if (TFlex.Application.ActiveDocument.ActiveView is View3D view3D)
			{
				IEnumerable<uint> nodes = _imageArrayModel.SelectedItems.Select(x => x.Data)
										  .Where(x => x is uint)
										  .Cast<uint>();
				// Only Node3D objects contribute a point. With no import the array is null, with
				// no matching node it is empty, and in both cases the camera stays put.
				FloatVector[] points = SelectedObject?.GetObjects(nodes)?.Where(x => x is Node3D)?.Cast<Node3D>()?.Select(n => new FloatVector(n.Geometry.Point))?.ToArray();
				if (points != null && points.Any())
				{
					view3D.MoveCameraToContainPoints(points, 0.5, animate: true);
				}
			}
		}

		private void BtnZoomToSelectedObject_Clicked(object sender, BaseEventArgs e)
		{
			// Zooms to the nodes of every image link of the import, selected or not.
			if (TFlex.Application.ActiveDocument.ActiveView is View3D view3D && SelectedObject != null)
			{
				IEnumerable<uint> nodes = SelectedObject.GetImageNodeLinks().Select(x => x.NodeId);
				FloatVector[] points = SelectedObject.GetObjects(nodes).Where(x => x is Node3D).Cast<Node3D>().Select(n => new FloatVector(n.Geometry.Point)).ToArray();
				if (points.Any())
				{
					view3D.MoveCameraToContainPoints(points, 0.5, animate: true);
				}
			}
		}

		private void BtnDisplayPreviewwin_Clicked(object sender, BaseEventArgs e)
		{
			FJPlugin.FJPreviewFloatingWindow.Visible = true;
		}

		private void CheckBoxOnlyLinkedNodes_CheckedChanged(object sender, CheckedChangedEventArgs e)
		{
			if (_listenToCheckedChanged)
			{
				UpdateShowOnlyLinkedNodeState();
			}
		}

		private void UpdateNonLinkedNodesVisibility(bool shouldBeVisible)
		{
			SelectedObject?.ChangeVisibilityForUnlinkedNodes(shouldBeVisible);
		}

		private void BtnDisplayAll_Clicked(object sender, BaseEventArgs e)
		{
			// Makes every image-linked node visible; nodes without an image are not in this list.
			SelectedObject?.ChangeNodeVibility((from x in SelectedObject.GetImageNodeLinks()
												select x.NodeId), true, false);
			updateVisibility();
			DeselectAllImages();
		}

		private void BtnDisplayAddSelected_Clicked(object sender, BaseEventArgs e)
		{
			IEnumerable<uint> nodeIds = _imageArrayModel.SelectedItems.Select(x => x.Data)
										.Where(x => x is uint)
										.Cast<uint>();
			IEnumerable<uint> visibleNodeIds = SelectedObject?.GetVisibleNodeLinks()?.Select(x => x.NodeId);
			// Example: visible nodes {3, 4} and selected {4, 9} give {3, 4, 9}. These ids get the
			// same flags as the show-only-selected button, so nodes already visible stay in the
			// shown set.
			IEnumerable<uint> shownNodeIds = nodeIds.Union(visibleNodeIds).Distinct();
			SelectedObject?.ChangeNodeVibility(shownNodeIds, true, true);
			updateVisibility();
			DeselectAllImages();
		}

		private void BtnDisplayOnlySelected_Clicked(object sender, BaseEventArgs e)
		{
			IEnumerable<uint> nodeIds = _imageArrayModel.SelectedItems.Select(x => x.Data)
										.Where(x => x is uint)
										.Cast<uint>();
			SelectedObject?.ChangeNodeVibility(nodeIds, true, true);
			updateVisibility();
			DeselectAllImages();
		}

		private void updateVisibility(bool add = false)
		{
			// Requires SelectedObject to be set, because it is used without a null check. Items
			// whose Data is not a uint keep their previous flag.
			IEnumerable<uint> visibleNodeIds = from x in SelectedObject.GetVisibleNodeLinks()
											   select x.NodeId;
			foreach (ImageItemDataModel item in _imageArrayModel.Items)
			{
				if (item.Data is uint nodeId)
				{
					item.IsVisibleInScene = visibleNodeIds.Contains(nodeId);
				}
			}
		}

		private void DeselectAllImages()
		{
			foreach (ImageItemDataModel item in _imageArrayModel.Items)
			{
				item.IsSelected = false;
			}
		}

		/// <summary>
		/// Lets the wrapper be passed wherever a PropertiesWindowFormBase is expected, handing over
		/// the inner form.
		/// </summary>
		public static implicit operator PropertiesWindowFormBase(FJFloatingWindowForm form)
		{
			return form._form;
		}

		public void DisplaySelectedObject(IFJImportedObject @object, ModelObject selection)
		{
			IFJImportedObject selectedObject = SelectedObject;
			// A scene pick keeps the current import if that import is already shown and the picked
			// object's id is among the selected list items. Example: import 5 shown, items 12 and
			// 17 selected, object 17 picked; SelectedObject stays as it is and only the top image
			// changes.
			bool pickedAmongSelected = false;
			if (selectedObject != null && selectedObject.IsObjectValid() && selectedObject.ObjectId == @object.ObjectId)
			{
				pickedAmongSelected = (from x in _imageArrayModel.SelectedItems.Select(x => x.Data)
									   select (uint)x).Contains((uint)selection.ObjectId);
			}
			if (!pickedAmongSelected)
			{
				SelectedObject = @object;
			}
			// A pick with no image link, or whose file is missing, shows the no-image marker.
			DisplayTopImage(SelectedObject?.GetImageNodeLink(selection));
		}

		private void DisplayTopImage(IImageNodeLink imageLink)
		{
			string imagePath = imageLink?.GetImagePath();
			// An empty path and a file that does not exist both set the "no-image" marker rather
			// than leaving the previous image in place.
			if (string.IsNullOrWhiteSpace(imagePath) || !File.Exists(imagePath))
			{
				_imgControl.ImageFile = "no-image";
			}
			else
			{
				_imgControl.ImageFile = imagePath;
			}
		}

		private void DisplayTopImage(string imagePath)
		{
			// Same rule as the overload above, for a path already taken from a list item.
			if (string.IsNullOrWhiteSpace(imagePath) || !File.Exists(imagePath))
			{
				_imgControl.ImageFile = "no-image";
			}
			else
			{
				_imgControl.ImageFile = imagePath;
			}
		}

		protected override void OnPropertyChanged(string property)
		{
			// Routes changes of these two properties to their side effects; other property names
			// are ignored here.
			if (property == "SelectedObject")
			{
				OnSelectedObjectChanged();
			}
			else if (property == "IsEnabled")
			{
				UpdateEnabled();
			}
		}

		private void RenderImageList()
		{
			// The list is rebuilt from scratch, so it is left empty when no import is selected.
			_imageArrayModel.Items.Clear();
			if (SelectedObject != null)
			{
				(from x in SelectedObject.GetImageNodeLinks()
				 select new ImageItemDataModel
				 {
					 ImagePath = x.GetImagePath(),
					 SubTitle = x.GetNodeType(),
					 Title = SelectedObject?.Document?.GetObjectById((ObjectId)x.NodeId)?.Name,
					 Data = x.NodeId
				 }).ToList().ForEach(x =>
				 {
					 _imageArrayModel.Items.Add(x);
				 });
				updateVisibility();
			}
		}

		private void OnSelectedObjectChanged()
		{
			// The enable state follows the new selection before the old mark manager is disposed
			// and a new one is made for this import.
			UpdateEnabled();
			_manager?.Dispose();
			_manager = new ObjectMarkManager();
			_listenToCheckedChanged = false;
			// Compares counts, not ids. The box ends unchecked only when as many links are visible
			// as exist (7 of 7) and checked otherwise (5 of 7). SelectedObject must be non-null
			// here.
			bool allLinksVisible = SelectedObject.GetVisibleNodeLinks().Count() == SelectedObject.GetImageNodeLinks().Count();
			if (_checkboxOnlyLinkedNodes != null)
			{
				if (allLinksVisible)
				{
					_checkboxOnlyLinkedNodes.CheckState = CheckState.Unchecked;
				}
				else
				{
					_checkboxOnlyLinkedNodes.CheckState = CheckState.Checked;
				}
			}
			_listenToCheckedChanged = true;
		}

		private void UpdateEnabled()
		{
			// IsEnabled overrides the selection: when it is false, both controls are disabled even
			// with an import selected.
			if (_isEnabled)
			{
				if (_listView != null)
				{
					_listView.IsEnabled = SelectedObject != null;
				}
				_imgControl.IsEnabled = SelectedObject != null;
			}
			else
			{
				if (_listView != null)
				{
					_listView.IsEnabled = false;
				}
				_imgControl.IsEnabled = false;
			}
		}

		private void UpdateShowOnlyLinkedNodeState()
		{
			// Runs only for a valid selected import. The work is wrapped in a document change
			// block so that the visibility switch is applied as one change.
			if (SelectedObject?.IsObjectValid() ?? false)
			{
				Document document = SelectedObject?.Document;
				document?.BeginChanges("Knoten Sichtbarkeit ändern");
				// Unchecked shows nodes without a linked image; checked hides them.
				UpdateNonLinkedNodesVisibility(_checkboxOnlyLinkedNodes.CheckState == CheckState.Unchecked);
				document?.ApplyChanges();
				document?.EndChanges();
			}
		}

		public void closeDocument()
		{
			if (_listView != null)
			{
				_listView.IsVisible = false;
			}
			// The field is cleared without going through the setter, so no SelectedObject change
			// is raised and the mark manager and checkbox keep their state.
			_selectedObject = null;
			_imgControl.ImageFile = null;
			_imageArrayModel.Items.Clear();
		}
	}
}
