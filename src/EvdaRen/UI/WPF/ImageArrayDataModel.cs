/*
 * Holds a list of image items and tracks which of them are selected. Each item added to the
 * observable list is hooked, so a change of its IsSelected flag updates LastSelectedItem and
 * notifies SelectedItems. Between BeginSelection and EndSelection those notifications are held
 * back and replaced by one at the end. A cached design-time instance fills the list from an image
 * export file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace WELBETOR.Plugins.Intergration.EvdaRen.UI.WPF
{
    internal class ImageArrayDataModel : PropertyChangedBase
    {
        public ICollection<ImageItemDataModel> Items { get; } 

        /// <summary>
        /// The query runs again on every enumeration and reflects the current flags; no list is
        /// stored.
        /// </summary>
        public IEnumerable<ImageItemDataModel> SelectedItems => from x in Items where x.IsSelected == true select x;

        private ImageItemDataModel _lastSelected;
        /// <summary>
        /// Set when an item becomes selected; deselecting that item does not clear it.
        /// </summary>
        public ImageItemDataModel LastSelectedItem 
        {
            get => _lastSelected;
            private set => SetProperty<ImageItemDataModel>(ref _lastSelected, value);
        }

        private bool _hasSelectionBegan = false;
        private bool _duringLastSelectionAnyChanges = false;

        private static ImageArrayDataModel _designTimeInstance = null;
        public static ImageArrayDataModel DesignTimeInstance
        {
            get
            {
                if(_designTimeInstance == null)
                {
                    var instance = new ImageArrayDataModel();

                    string fileName = @"F:\WELBETOR\Files\EvdaRen\Treppe im Megacad Export\Treppe im Megacad Export\Treppe (eigentlich Megacad Export).xml";
                    var export = Xml.FJXmlReaderFactory.CreateReader(FJTargetType.EvdaRen, fileName).ReadFJImageExport(fileName);

                    // Image paths in the export are resolved against the export file's folder.
                    string dir = (new System.IO.FileInfo(fileName)).Directory.FullName;

                    // Index counter: items 0 to 3 start selected and items 0 to 5 start visible,
                    // so ten images give four selected and six visible.
                    int c = 0;
                    foreach (var item in export.Images)
                    {
                        instance.Items.Add(new ImageItemDataModel()
                        {
                            Title = item.Type,
                            SubTitle = item.Path,
                            ImagePath = System.IO.Path.Combine(dir, item.Path),
                            IsSelected = c <= 3,
                            IsVisibleInScene = c <= 5
                        });
                        c++;
                    }

                    // Cached in a static field, so the export is read only on first access.
                    _designTimeInstance = instance;
                }

                return _designTimeInstance;
            }
        }

        public ImageArrayDataModel()
        {
            var col = new ObservableCollection<ImageItemDataModel>();
            // The handler is attached before the list is exposed, so every later Add through Items
            // is hooked.
            col.CollectionChanged += Items_CollectionChanged;

            Items = col;
        }

        private void Items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if(e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (var item in e.NewItems)
                {
                    var model = item as ImageItemDataModel;
                    if(model != null)
                    {
                        // Removing first keeps a single subscription even if the same item is
                        // added twice.
                        model.PropertyChanged -= Model_PropertyChanged;
                        model.PropertyChanged += Model_PropertyChanged;
                    }
                }
            }
        }

        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == nameof(ImageItemDataModel.IsSelected))
            {
                var item = sender as ImageItemDataModel;
                if (item != null && item.IsSelected)
                {
                    LastSelectedItem = item;
                }

                // Outside a batch each flag change notifies at once; inside a batch it is only
                // recorded.
                if (!_hasSelectionBegan)
                {
                    FirePropertyChanged(nameof(ImageArrayDataModel.SelectedItems));
                }
                else
                {
                    _duringLastSelectionAnyChanges = true;
                }
            }
        }

        public void BeginSelection()
        {
            _hasSelectionBegan = true;
        }

        /// <summary>
        /// Example: BeginSelection, selecting three items, then EndSelection gives one
        /// SelectedItems notification instead of three, and none if nothing changed.
        /// </summary>
        public void EndSelection()
        {
            _hasSelectionBegan = false;
            if (_duringLastSelectionAnyChanges)
            {
                FirePropertyChanged(nameof(ImageArrayDataModel.SelectedItems));
            }

            // Reset so the next batch starts clean.
            _duringLastSelectionAnyChanges = false;
        }
    }
}
