/*
 * Code-behind for a WPF user control that tracks which image item the pointer is over. Mouse enter
 * and leave handlers read the item from the element's DataContext and set or clear
 * HighlightedItem, which raises HightlightedItemChanged.
 */
using WELBETOR.Plugins.Intergration.EvdaRen.UI.WPF;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WELBETOR.Plugins.Intergration.EvdaRen.UI.WPF
{
    /// <summary>
    /// Interaction logic for ImageArrayPreview.xaml
    /// </summary>
    public partial class ImageArrayPreview : UserControl
    {

        internal event EventHandler HightlightedItemChanged;

        private ImageItemDataModel _highlighted = null;
        internal ImageItemDataModel HighlightedItem
        {
            get => _highlighted;
            set
            {
                _highlighted = value;
                // Raised on every assignment, even when the value is unchanged.
                HightlightedItemChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        public ImageArrayPreview()
        {
            InitializeComponent();
        }

        private void Button_MouseEnter(object sender, MouseEventArgs e)
        {
            var frw = sender as FrameworkElement;
            if (frw != null)
            {
                var item = frw.DataContext as ImageItemDataModel;
                if (item != null)
                {
                    HighlightedItem = item;
                }
            }
        }

        private void Button_MouseLeave(object sender, MouseEventArgs e)
        {
            var frw = sender as FrameworkElement;
            if (frw != null)
            {
                var item = frw.DataContext as ImageItemDataModel;
                // Clears only while the left element is still the highlighted one: if B is entered
                // before A is left, leaving A must not remove B.
                if (item != null && _highlighted == item)
                {
                    HighlightedItem = null;
                }
            }
        }
    }
}
