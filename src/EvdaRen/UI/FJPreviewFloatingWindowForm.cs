/*
 * Shows a single image file in a 600 by 600 WPF Image inside a host floating form. ImageFile is
 * set through SetProperty, and the OnPropertyChanged override reacts to that property by reloading
 * or clearing the picture. An implicit conversion hands the inner form to the host.
 */
using System;

namespace WELBETOR.Plugins.Intergration.EvdaRen.UI
{
    internal class FJPreviewFloatingWindowForm : PropertyChangedBase
    {

        public string ImageFile
        {
            get
            {
                return _imageFile;
            }
            set
            {
                SetProperty<string>(ref _imageFile, value, nameof(ImageFile));
            }
        }

        private TFlex.Dialogs.ControlsWindowForm _form = new TFlex.Dialogs.ControlsWindowForm("preview_control_form");

        private string _imageFile = "";
        private System.Windows.Controls.Image _imageControl = new System.Windows.Controls.Image { Width = 600, Height = 600 };

        public FJPreviewFloatingWindowForm()
        {
            // The native control's minimum size matches the Image, so the picture area is not laid
            // out smaller than 600 by 600.
            _form.Controls.Add(new TFlex.Dialogs.NativeControl("preview_native_control", new TFlex.Dialogs.WPFWindow(_imageControl))
            {
                MinHeight = 600,
                MinWidth = 600,
            });
        }

        protected override void OnPropertyChanged(string property)
        {
            // Notifications for any other property name have no effect here.
            if (property == nameof(ImageFile))
            {
                // There is no existence check here. A relative path is made absolute, a path that
                // cannot be read throws, and an empty value clears the image.
                if (!String.IsNullOrWhiteSpace(ImageFile))
                {
                    System.Windows.Media.Imaging.BitmapImage imageSource = new System.Windows.Media.Imaging.BitmapImage();

                    // OnLoad reads the file fully at EndInit, so the file is not held open while
                    // the picture is shown.
                    imageSource.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                    imageSource.BeginInit();
                    imageSource.UriSource = new Uri(System.IO.Path.GetFullPath(ImageFile), UriKind.Absolute);
                    imageSource.EndInit();

                    _imageControl.Source = imageSource;
                }
                else
                {
                    _imageControl.Source = null;
                }
            }
        }

        public static implicit operator TFlex.Command.PropertiesWindowFormBase(FJPreviewFloatingWindowForm form) => form._form;
    }
}
