/*
 * View model for one image tile: title texts, selection and scene-visibility flags, and a bitmap
 * built from ImagePath. Every setter goes through SetProperty for change notification, and
 * SelectCommand toggles IsSelected so that a bound button can flip the selection.
 */
using System;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace WELBETOR.Plugins.Intergration.EvdaRen.UI.WPF
{
    /// <summary>
    /// A single image tile. Each new path gets a BitmapImage of its own.
    /// </summary>
    internal class ImageItemDataModel : PropertyChangedBase
    {
        /// <summary>
        /// Replaced rather than reused whenever ImagePath changes; ImageSource returns whichever
        /// instance is current.
        /// </summary>
        private BitmapImage _bmp = new BitmapImage();

        private string _title = "";
        private string _subTitle = "";
        private string _imagePath = "";
        private bool _isSelected = false;
        private bool _isVisibleInScene = true;

        public ImageSource ImageSource => _bmp;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                SetProperty<bool>(ref _isSelected, value);
            }
        }

        public bool IsVisibleInScene
        {
            get => _isVisibleInScene;
            set
            {
                SetProperty<bool>(ref _isVisibleInScene, value);
            }
        }


        public string Title
        {
            get => _title;
            set
            {
                SetProperty<string>(ref _title, value);
            }
        }

        public string SubTitle
        {
            get => _subTitle;
            set
            {
                SetProperty<string>(ref _subTitle, value);
            }
        }

        public string ImagePath
        {
            get => _imagePath;
            set
            {
                // A BitmapImage accepts BeginInit only once, so a new one is made for each path. A
                // path that cannot be loaded is shown as a message instead of being raised.
                SetProperty<string>(ref _imagePath, value, () =>
                {
                    try
                    {
                        // GetFullPath runs first, so a malformed path throws before _bmp is
                        // replaced, and the old picture stays.
                        var imgUri = new Uri(System.IO.Path.GetFullPath(_imagePath), UriKind.Absolute);
                        _bmp = new BitmapImage();
                        _bmp.BeginInit();
                        _bmp.CacheOption = BitmapCacheOption.OnLoad;
                        _bmp.UriSource = imgUri;
                        _bmp.EndInit();
                        // Notifying only after EndInit lets bindings fetch the new bitmap once it
                        // is fully set up.
                        FirePropertyChanged(nameof(ImageSource));
                    }
                    catch (Exception e)
                    {
                        e.ShowMessage();
                    }
                });
            }
        }

        public object Data { get; set; }

        /// <summary>
        /// A new command is built on each read, and every one of them toggles this same item.
        /// </summary>
        public ICommand SelectCommand => new Command(() =>
        {
            IsSelected = !IsSelected;
        });

        public ImageItemDataModel()
        {
            // Only the initial bitmap, which has no source, gets its cache option here; each path
            // bitmap sets its own.
            _bmp.CacheOption = BitmapCacheOption.OnLoad;
        }
    }
}
