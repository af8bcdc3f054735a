/*
 * Wraps a WPF Image in a host native control and switches its picture by file path. The
 * constructor reads two placeholder bitmaps from embedded resources before the Image gets its
 * first source. Each new ImageFile value then selects a bitmap of that file, the no-image
 * placeholder or the general placeholder. The WPF Loaded event is forwarded as a plain event, and
 * an implicit conversion hands the inner control to host layouts.
 */
using System;

namespace WELBETOR.Plugins.Intergration.EvdaRen.UI
{
    internal class FJNativeImageControl
    {
        /// <summary>
        /// Raised for each WPF Loaded of the inner Image, with this wrapper as sender.
        /// </summary>
        public event EventHandler Loaded;

        private string _imageFile = "";
        public string ImageFile
        {
            get => _imageFile;
            set
            {
                // Equal values are ignored, so assigning the same path again does not reload the
                // file.
                if(_imageFile != value)
                {
                    _imageFile = value;
                    OnImageFileChanged();
                }
            }
        }

        public bool IsEnabled
        {
            get => _imageControl.IsEnabled;
            set
            {
                _imageControl.IsEnabled = value;
            }
        }

        private TFlex.Dialogs.NativeControl _control = new TFlex.Dialogs.NativeControl("native_image"); 
        private System.Windows.Controls.Image _imageControl = new System.Windows.Controls.Image();

        /// <summary>
        /// A placeholder stays null when its resource is missing, and the Image then shows nothing
        /// in that case.
        /// </summary>
        private System.Windows.Media.ImageSource _imagePlaceholder;
        private System.Windows.Media.ImageSource _noImagePlaceholder;

        public double MinHeight
        {
            get => _control.MinHeight;
            set
            {
                _control.MinHeight = value;
            }
        }

        public double MaxHeight
        {
            get => _control.MaxHeight;
            set
            {
                _control.MaxHeight = value;
            }
        }


        public FJNativeImageControl()
        {
            

            // The placeholders must be loaded before the source below is set, or the Image starts
            // blank.
            InitImagePlaceholder();
            InitNoImagePlaceholder();

            _imageControl.Stretch = System.Windows.Media.Stretch.Uniform;
            _imageControl.Source = _imagePlaceholder;
            _control.Window = new TFlex.Dialogs.WPFWindow(_imageControl);

            // Set through the properties, so the limits land on the native control.
            MinHeight = 200;
            MaxHeight = 400;

            _imageControl.Loaded += _imageControl_Loaded;
        }

        private void InitImagePlaceholder()
        {
            using (var stream = ResourceLoader.LoadAsStream("WELBETOR.Plugins.Intergration.EvdaRen", "Images", "image.png"))
            {
                if (stream == null)
                {
                    return;
                }

                var bitmap_image = new System.Windows.Media.Imaging.BitmapImage();
                bitmap_image.BeginInit();
                // OnLoad decodes the stream fully in EndInit, which lets the using block dispose
                // of it right after.
                bitmap_image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                bitmap_image.StreamSource = stream;
                bitmap_image.EndInit();
                // A frozen bitmap is immutable and can be shared across threads and controls.
                bitmap_image.Freeze();

                _imagePlaceholder = bitmap_image;
            }
        }

        private void InitNoImagePlaceholder()
        {
            using (var stream = ResourceLoader.LoadAsStream("WELBETOR.Plugins.Intergration.EvdaRen", "Images", "no_image.png"))
            {
                if (stream == null)
                {
                    return;
                }

                var bitmap_image = new System.Windows.Media.Imaging.BitmapImage();
                bitmap_image.BeginInit();
                bitmap_image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                bitmap_image.StreamSource = stream;
                bitmap_image.EndInit();
                bitmap_image.Freeze();

                _noImagePlaceholder = bitmap_image;
            }
        }

        private void _imageControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            Loaded?.Invoke(this, EventArgs.Empty);
        }

        private void OnImageFileChanged()
        {
            // Example: an existing file is loaded; "No-Image" in any letter case gives the
            // no-image placeholder; an empty path or a missing file gives the general placeholder.
            if (!string.IsNullOrWhiteSpace(_imageFile) && System.IO.File.Exists(_imageFile))
            {


                System.Windows.Media.Imaging.BitmapImage imageSource = new System.Windows.Media.Imaging.BitmapImage();

                imageSource.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                imageSource.BeginInit();
                // A relative path is made absolute first, as the Uri needs.
                imageSource.UriSource = new Uri(System.IO.Path.GetFullPath(_imageFile), UriKind.Absolute);
                imageSource.EndInit();

                _imageControl.Source = imageSource;
            }
            else
            {
                if (string.Compare(_imageFile, "no-image", true) == 0)
                {
                    _imageControl.Source = _noImagePlaceholder;
                }
                else
                {
                    _imageControl.Source = _imagePlaceholder;
                }
            }
        }


        public static implicit operator TFlex.Dialogs.BaseControl(FJNativeImageControl imgControl) => imgControl._control;
    }
}
