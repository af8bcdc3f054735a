/*
 * Builds a floating window with one tab that shows a reference picture in a WPF Image hosted
 * through a native control, and lets the wrapper be used wherever the host expects a properties
 * window form. All setup happens in the constructor, and the tab control is filled before it is
 * added to the form.
 */
using System;

namespace WELBETOR.Plugins.Intergration.EvdaRen.UI
{
    public class FJFloatingWindowFormLegacy
    {
        private TFlex.Dialogs.ControlsWindowForm _form;
        private TFlex.Dialogs.TabControl _tabControl = new TFlex.Dialogs.TabControl("tab");

        public FJFloatingWindowFormLegacy()
        {
            _form = new TFlex.Dialogs.ControlsWindowForm();

            _form.Caption = "EvdaRen Integration";

            CreateTabs();

            _form.Controls.Add(_tabControl);

        }

        private void CreateTabs()
        {
            var tab1 = new TFlex.Dialogs.Tab();
            tab1.Icon = new TFlex.Dialogs.Icon(ResourceLoader.LoadIcon("WELBETOR.Plugins.Intergration.EvdaRen", "Icons", "image.ico"));
            tab1.Tag = "Referenzbild";

            var image = new System.Windows.Controls.Image()
            {
                              
            };

            var n = new TFlex.Dialogs.NativeControl("native", new TFlex.Dialogs.WPFWindow(image), 100);
            // The hosted Image is kept between 200 and 400 units tall.
            n.MinHeight = 200;
            n.MaxHeight = 400;

            tab1.Control = n;

            

            System.Windows.Media.Imaging.BitmapImage imageSource = new System.Windows.Media.Imaging.BitmapImage();

            // The reference image is shown only where its file exists; elsewhere the tab stays
            // empty instead of EndInit throwing.
            string referenceImage = @"G:\IMG\t.jpg";
            if (System.IO.File.Exists(referenceImage))
            {
                imageSource.BeginInit();
                imageSource.UriSource = new Uri(referenceImage, UriKind.Absolute);
                // OnLoad reads the whole file during EndInit, so the file is not held open
                // afterwards.
                imageSource.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                imageSource.EndInit();

                image.Source = imageSource;
            }
            // Uniform scaling keeps the picture's aspect ratio inside the tab.
            image.Stretch = System.Windows.Media.Stretch.Uniform;

            _tabControl.Tabs.Add(tab1);

        }


        /// <summary>
        /// Hands out the inner form, so the wrapper can be passed straight to host calls.
        /// </summary>
        public static implicit operator TFlex.Command.PropertiesWindowFormBase(FJFloatingWindowFormLegacy form) => form._form;
    }
}
