/*
 * Shows a modal import dialog that displays the input paths from the given settings and lets the
 * user edit the processing options. The constructor builds two frames, each preset from the
 * settings: an input frame whose path fields are read-only, and a processing frame with a numeric
 * threshold, two checkboxes and a root name field. ShowDialog opens them as a single page. Only on
 * confirmation does it write the four processing values back into the stored settings and return
 * them; the paths are shown but never read back.
 */
using System.Collections.Generic;

namespace WELBETOR.Plugins.Intergration.EvdaRen.UI
{
    public class FJImportDialog
    {
        /// <summary>
        /// Settings that seed every control and receive the edited values on confirmation.
        /// </summary>
        private FJSettings _settings;

        private TFlex.Dialogs.ControlsWindowForm _form = new TFlex.Dialogs.ControlsWindowForm();

        private TFlex.Dialogs.PathControl _folderTextControl = new TFlex.Dialogs.PathControl("folder");
        private TFlex.Dialogs.PathControl _dwgTextControl = new TFlex.Dialogs.PathControl("dwg");
        private TFlex.Dialogs.PathControl _xmlTextControl = new TFlex.Dialogs.PathControl("xml");

        private TFlex.Dialogs.ToggleControl _removeDublicateNodesControl = new TFlex.Dialogs.ToggleControl("rdn", TFlex.Dialogs.ToggleControlType.CheckBox);
        private TFlex.Dialogs.ToggleControl _convertLayerStructureToFolderControl = new TFlex.Dialogs.ToggleControl("rdn", TFlex.Dialogs.ToggleControlType.CheckBox);

        private TFlex.Dialogs.CompoundStringControl _layerStructureRootNameControl = new TFlex.Dialogs.CompoundStringControl("lsrn");

        private TFlex.Dialogs.NumericInputControl _identicalCoordinatesThresholdControl = new TFlex.Dialogs.NumericInputControl("ict");
        

        public FJImportDialog(FJSettings settings)
        {
            _settings = settings;

            // Both builders read _settings, so it has to be assigned before they run.
            var infoControl = CreateInputInfoControl();
            var paramsControl = CreateProcessingParametersControl();

            _form.Controls.Add(infoControl);
            _form.Controls.Add(paramsControl);

        }

        public bool ShowDialog(out FJSettings settings)
        {
            // On cancel the out value stays default and false is returned, so callers must check
            // the result before using it.
            settings = default(FJSettings);

            // _form, built in the constructor, becomes the single page of a new modal dialog on
            // each call.
            var dlg = new TFlex.Dialogs.ModalDialog("EvdaRen Import");
            dlg.Pages.Add(new TFlex.Dialogs.ModalDialogPage("Importparameter", _form));

            if (dlg.ShowDialog())
            {
                // An unset checkbox state reads as false through GetValueOrDefault.
                _settings.ConvertLayerStructureToFolderStructure = _convertLayerStructureToFolderControl.IsChecked.GetValueOrDefault();
                _settings.IdenticalCoordinatesDistanceThreshold = _identicalCoordinatesThresholdControl.Value;
                _settings.LayerStructureRootName = _layerStructureRootNameControl.Text;
                _settings.RemoveDublicateCoordinateNodes = _removeDublicateNodesControl.IsChecked.GetValueOrDefault();

                settings = _settings;
                return true;
            }

            return false;
        }

        #region Private part

        private TFlex.Dialogs.BaseControl CreateInputInfoControl()
        {
            var frame = new TFlex.Dialogs.FrameControl("frame_input");
            frame.HeaderText = "Eingabe";

            var groupControl = new TFlex.Dialogs.GroupControl("info");
            
            // The paths are copied from ImportParameters once, here; later changes to the settings
            // do not reach these fields.
            _folderTextControl.Text = _settings.ImportParameters.Folder;
            _dwgTextControl.Text = _settings.ImportParameters.DWGFile;
            _xmlTextControl.Text = _settings.ImportParameters.XMLFile;

            _folderTextControl.Label = "Ordner";
            _dwgTextControl.Label = "DWG";
            _xmlTextControl.Label = "XML";
                        
            _folderTextControl.LabelPosition = TFlex.Dialogs.LabelPosition.Top;
            _dwgTextControl.LabelPosition = TFlex.Dialogs.LabelPosition.Top;
            _xmlTextControl.LabelPosition = TFlex.Dialogs.LabelPosition.Top;

            // Disabling keeps the user from editing the paths.
            _folderTextControl.IsEnabled = false;
            _dwgTextControl.IsEnabled = false;
            _xmlTextControl.IsEnabled = false;

            _folderTextControl.LabelPadding = TFlex.Dialogs.LabelPadding.AddSpaceIfNotExist;
            _dwgTextControl.LabelPadding = TFlex.Dialogs.LabelPadding.AddSpaceIfNotExist;
            _xmlTextControl.LabelPadding = TFlex.Dialogs.LabelPadding.AddSpaceIfNotExist;

            groupControl.Children.Add(_folderTextControl);
            groupControl.Children.Add(_dwgTextControl);
            groupControl.Children.Add(_xmlTextControl);

            frame.Children.Add(groupControl);

            return frame;

        }

        private TFlex.Dialogs.BaseControl CreateProcessingParametersControl()
        {
            var frame = new TFlex.Dialogs.FrameControl("frame_processing");
                        
            var group = new TFlex.Dialogs.GroupControl("processing_group");
             
            _removeDublicateNodesControl.LabelPosition = TFlex.Dialogs.LabelPosition.Top;
            _removeDublicateNodesControl.Label = "Identische Knoten entfernen";
            // The bool becomes a check state here, and ShowDialog maps it back through IsChecked.
            _removeDublicateNodesControl.CheckState = _settings.RemoveDublicateCoordinateNodes ? TFlex.Dialogs.CheckState.Checked : TFlex.Dialogs.CheckState.Unchecked;

            _convertLayerStructureToFolderControl.LabelPosition = TFlex.Dialogs.LabelPosition.Top;
            _convertLayerStructureToFolderControl.Label = "Layer in Ordner-Struktur umwandeln";
            _convertLayerStructureToFolderControl.CheckState = _settings.ConvertLayerStructureToFolderStructure ? TFlex.Dialogs.CheckState.Checked : TFlex.Dialogs.CheckState.Unchecked;

            _layerStructureRootNameControl.Label = "Hauptordername";
            _layerStructureRootNameControl.LabelPosition = TFlex.Dialogs.LabelPosition.Top;
            _layerStructureRootNameControl.Text = _settings.LayerStructureRootName;

            _layerStructureRootNameControl.TextVariableOn = false;

            // The root name is optional: it is not required and its requirement is flagged as met
            // from the start.
            _layerStructureRootNameControl.IsRequirementMet = true;
            _layerStructureRootNameControl.IsRequired = false;


            _identicalCoordinatesThresholdControl.Label = "Genauiglkeit zur Identitätsbestimmung(mm)";
            _identicalCoordinatesThresholdControl.LabelPosition = TFlex.Dialogs.LabelPosition.Top;
            _identicalCoordinatesThresholdControl.AllowVariable = false;
            _identicalCoordinatesThresholdControl.IsManyValues = false;
            // The threshold is edited in millimetres, as its label states.
            _identicalCoordinatesThresholdControl.Value = _settings.IdenticalCoordinatesDistanceThreshold;

            // Both step sizes are 0.001, so one spin click moves the value by one thousandth, for
            // example from 0.010 to 0.011.
            _identicalCoordinatesThresholdControl.UserIncrementStep = 0.001;
            _identicalCoordinatesThresholdControl.IncrementStep = 0.001;
            // Fractional values such as 0.005 are allowed because IsIntegral is off.
            _identicalCoordinatesThresholdControl.IsIntegral = false;
            _identicalCoordinatesThresholdControl.HasUpDown = true;
            _identicalCoordinatesThresholdControl.SpinStepAction = TFlex.Dialogs.SpinStepAction.Value;
            
            _identicalCoordinatesThresholdControl.IsRequirementMet = true;
            _identicalCoordinatesThresholdControl.IsRequired = false;

            // The order added here is the order shown: threshold, duplicate removal, folder
            // conversion, root name.
            group.Children.Add(_identicalCoordinatesThresholdControl);
            group.Children.Add(_removeDublicateNodesControl);
            group.Children.Add(_convertLayerStructureToFolderControl);
            group.Children.Add(_layerStructureRootNameControl);

            frame.Children.Add(group);

            return frame;
        }

        #endregion
    }
}
