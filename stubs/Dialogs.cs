// Stand-in for the host CAD's API: dialog and panel controls. They draw nothing; they keep the
// values the plug-in sets, and a modal dialog answers as the user would by pressing OK, unless the
// host set it to cancel (Host.CancelDialogs).
using System;
using System.Collections.Generic;
using TFlex.Command;

namespace TFlex.Dialogs
{
    public class BaseControl
    {
        public BaseControl(string name = null)
        {
        }

        public string Label { get; set; }

        public LabelPosition LabelPosition { get; set; }

        public LabelPadding LabelPadding { get; set; }

        public string HintText { get; set; }

        public string ExtendedHintText { get; set; }

        public bool IsEnabled { get; set; } = true;

        public bool IsVisible { get; set; } = true;

        public bool IsRequired { get; set; }

        public bool IsRequirementMet { get; set; }

        public double MinHeight { get; set; }

        public double MaxHeight { get; set; }

        public double MinWidth { get; set; }

        public event EventHandler<BaseEventArgs> GotFocus;
    }

    public class BaseEventArgs : EventArgs
    {
    }

    public class CheckedChangedEventArgs : BaseEventArgs
    {
    }

    public class GroupControl : BaseControl
    {
        public GroupControl(string name) : base(name)
        {
        }

        public List<BaseControl> Children { get; } = new List<BaseControl>();
    }

    public class FrameControl : GroupControl
    {
        public FrameControl(string name) : base(name)
        {
        }

        public string HeaderText { get; set; }
    }

    public class ExpanderControl : FrameControl
    {
        public ExpanderControl(string name) : base(name)
        {
        }

        public bool IsExpanded { get; set; }
    }

    public class PathControl : BaseControl
    {
        public PathControl(string name) : base(name)
        {
        }

        public string Text { get; set; }
    }

    public class CompoundStringControl : PathControl
    {
        public CompoundStringControl(string name) : base(name)
        {
        }

        public bool TextVariableOn { get; set; }
    }

    public class ToggleControl : BaseControl
    {
        private CheckState _checkState;

        public ToggleControl(string name, ToggleControlType type) : base(name)
        {
        }

        public ToggleControl(string name, string label, ToggleControlType type) : base(name)
        {
            Label = label;
        }

        public CheckState CheckState
        {
            get => _checkState;
            set
            {
                bool changed = _checkState != value;
                _checkState = value;
                if (changed)
                    CheckedChanged?.Invoke(this, new CheckedChangedEventArgs());
            }
        }

        /// <summary>Null for the indeterminate state.</summary>
        public bool? IsChecked => CheckState == CheckState.Indeterminate ? (bool?)null : CheckState == CheckState.Checked;

        public event EventHandler<CheckedChangedEventArgs> CheckedChanged;
    }

    public class NumericInputControl : BaseControl
    {
        public NumericInputControl(string name) : base(name)
        {
        }

        public double Value { get; set; }

        public bool AllowVariable { get; set; }

        public bool IsManyValues { get; set; }

        public double UserIncrementStep { get; set; }

        public double IncrementStep { get; set; }

        public bool IsIntegral { get; set; }

        public bool HasUpDown { get; set; }

        public SpinStepAction SpinStepAction { get; set; }
    }

    public class ButtonControl : BaseControl
    {
        /// <summary>
        /// The button text is dropped here, so this stub keeps no caption, whereas the host's
        /// button shows the text it is given.
        /// </summary>
        public ButtonControl(string name, string text) : base(name)
        {
        }

        public Icon Icon { get; set; }

        /// <summary>
        /// Nothing in this stub raises Clicked, since no button can be pressed; in the host it
        /// fires when the user clicks the button.
        /// </summary>
        public event EventHandler<BaseEventArgs> Clicked;
    }

    public class ObjectSelectControl : BaseControl
    {
        public ObjectSelectControl(string name) : base(name)
        {
        }

        public bool IsReadOnly { get; set; }

        public string PlaceholderText { get; set; }

        public ToolVisibility AllowUserClear { get; set; }

        public ToolVisibility AllowUserAdd { get; set; }

        public ToolVisibility AllowUserRemove { get; set; }

        public ObjectSelectControlMode Mode { get; set; }
    }

    public class GridControl : BaseControl
    {
        public const double AutoRatioValue = -1;

        public GridControl(string name, int rows, int columns) : base(name)
        {
            WidthRatios = new double[columns];
        }

        public double[] WidthRatios { get; }

        /// <summary>
        /// The control is not stored at the given cell in this stub, unlike the host's grid, which
        /// lays it out there.
        /// </summary>
        public void SetControl(int row, int column, BaseControl control)
        {
        }

        /// <summary>
        /// The span is ignored here; the host's grid stretches the cell across that many columns.
        /// </summary>
        public void SetColumnSpan(int row, int column, int span)
        {
        }
    }

    /// <summary>Hosts a window of another toolkit; the stand-in only keeps it.</summary>
    public class NativeControl : BaseControl
    {
        public NativeControl(string name, WPFWindow window = null, double height = 0) : base(name)
        {
            Window = window;
        }

        public WPFWindow Window { get; set; }
    }

    public class WPFWindow
    {
        public WPFWindow(object element)
        {
        }
    }

    public class TabControl : BaseControl
    {
        public TabControl(string name) : base(name)
        {
        }

        public List<Tab> Tabs { get; } = new List<Tab>();
    }

    public class Tab
    {
        public Icon Icon { get; set; }

        public object Tag { get; set; }

        public BaseControl Control { get; set; }
    }

    public class Icon
    {
        public Icon(System.Drawing.Icon icon)
        {
        }
    }

    public class ControlsWindowForm : PropertiesWindowFormBase
    {
        public ControlsWindowForm(string name = null)
        {
        }

        public string Caption { get; set; }

        public List<BaseControl> Controls { get; } = new List<BaseControl>();
    }

    public class ModalDialog
    {
        public ModalDialog(string caption)
        {
        }

        public List<ModalDialogPage> Pages { get; } = new List<ModalDialogPage>();

        /// <summary>True as for OK, false as for Cancel when the host set Host.CancelDialogs.</summary>
        public bool ShowDialog() => !Host.CancelDialogs;
    }

    public class ModalDialogPage
    {
        /// <summary>
        /// Caption and form are dropped, so a page holds nothing here, whereas the host's dialog
        /// shows the form on a page with that caption.
        /// </summary>
        public ModalDialogPage(string caption, ControlsWindowForm form)
        {
        }
    }

    public enum LabelPosition
    {
        Top,
        Above
    }

    public enum LabelPadding
    {
        AddSpaceIfNotExist
    }

    public enum CheckState
    {
        Unchecked,
        Checked,
        Indeterminate
    }

    public enum ToggleControlType
    {
        CheckBox,
        CheckButtonAsCheckBox
    }

    public enum SpinStepAction
    {
        Value
    }

    public enum ToolVisibility
    {
        Disabled
    }

    public enum ObjectSelectControlMode
    {
        SpecificObject
    }
}
