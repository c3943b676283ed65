/*
 * Builds the settings page in code, binding its controls to view-model settings and commands.
 */
using Pribevel.Mobile.Core.Controls;
using Pribevel.Mobile.Core.ViewModels;
using MvvmCross.Forms.Bindings;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pribevel.Mobile.Core.Views
{
    public partial class SettingsPage : BaseContentPage<SettingsViewModel>
    {
        /// <summary>
        /// Resources are looked up on the page first, then in the application; most inputs bind
        /// IsEnabled to the inverse of SettingsReadOnly.
        /// </summary>
        private void InitializeComponent()
        {
            object Resource(string key)
            {
                if (Resources != null && Resources.TryGetValue(key, out object value))
                    return value;
                return Application.Current.Resources[key];
            }

            Binding ReadOnlyInverse() =>
                new Binding("SettingsReadOnly", converter: (IValueConverter)Resource("inverseBooleanConverter"));

            var settingsLayout = new StackLayout { Style = (Style)Resource("dialogPageLayout") };

            Label AddHeader(string text)
            {
                var header = new Label { Style = (Style)Resource("headerLabel") };
                header.Text = text;
                settingsLayout.Children.Add(header);
                return header;
            }

            RadioButton CreateRadioButton(string path, BindingMode mode, string group, string content)
            {
                var radioButton = new RadioButton { Style = (Style)Resource("settingsRadioButton") };
                radioButton.SetBinding(RadioButton.IsCheckedProperty, new Binding(path, mode));
                radioButton.GroupName = group;
                radioButton.Content = content;
                radioButton.SetBinding(IsEnabledProperty, ReadOnlyInverse());
                return radioButton;
            }

            Switch CreateSwitch(string path, BindingMode mode)
            {
                var toggle = new Switch { Style = (Style)Resource("syncSwitch") };
                toggle.SetBinding(Switch.IsToggledProperty, new Binding(path, mode));
                return toggle;
            }

            void AddSwitchRow(string text, Switch toggle)
            {
                var row = new StackLayout { Orientation = StackOrientation.Horizontal };
                var label = new Label { Style = (Style)Resource("syncLabel") };
                label.Text = text;
                row.Children.Add(label);
                row.Children.Add(toggle);
                settingsLayout.Children.Add(row);
            }

            var readOnlyLabel = new Label { Text = "Settings disabled by selected profile." };
            readOnlyLabel.SetBinding(IsVisibleProperty, new Binding("SettingsReadOnly"));
            settingsLayout.Children.Add(readOnlyLabel);

            AddHeader("Camera");
            settingsLayout.Children.Add(CreateRadioButton("UseInternalCamera", BindingMode.TwoWay, "CameraMode", "Camera Preview Mode"));
            settingsLayout.Children.Add(CreateRadioButton("UseImageGallery", BindingMode.TwoWay, "CameraMode", "Photo Gallery"));
            var fieldCameraButton = CreateRadioButton("UseInternalCameraNoPrompt", BindingMode.TwoWay, "CameraMode", "Field Camera Mode");
            fieldCameraButton.SetBinding(IsVisibleProperty, new Binding("ShowFieldMode"));
            settingsLayout.Children.Add(fieldCameraButton);
            settingsLayout.Children.Add(CreateRadioButton("UseNeoSpectraScanner", BindingMode.TwoWay, "CameraMode", "NeoSpectra Scanner"));
            var scannerNameLabel = new Label();
            scannerNameLabel.SetBinding(Label.TextProperty, new Binding("NeoSpectraScannerName"));
            settingsLayout.Children.Add(scannerNameLabel);
            var connectButton = new Button { Text = "Connect" };
            connectButton.SetBinding(Button.CommandProperty, new Binding("BluetoothCommand"));
            settingsLayout.Children.Add(connectButton);

            AddHeader("Field Mode Options");
            var autoExposureSwitch = CreateSwitch("FieldModeAutoExposureOn", BindingMode.TwoWay);
            autoExposureSwitch.SetBinding(IsEnabledProperty, ReadOnlyInverse());
            AddSwitchRow("Auto Exposure On", autoExposureSwitch);
            settingsLayout.Children.Add(CreateRadioButton("FieldModeShowDepth", BindingMode.TwoWay, "FieldModeDisplay", "Show Next Depth"));
            settingsLayout.Children.Add(CreateRadioButton("FieldModeShowCount", BindingMode.TwoWay, "FieldModeDisplay", "Show Photo Count"));

            AddHeader("Camera Orientation");
            settingsLayout.Children.Add(CreateRadioButton("DefaultCameraOrientation", BindingMode.Default, "ImageOrientation", "Use Phone Orientation"));
            settingsLayout.Children.Add(CreateRadioButton("PortraitCameraOrientation", BindingMode.Default, "ImageOrientation", "Force Portrait Orientation"));
            settingsLayout.Children.Add(CreateRadioButton("LandscapeCameraOrientation", BindingMode.Default, "ImageOrientation", "Force Landscape Orientation"));

            AddHeader("Capture");
            var collectionCreationSwitch = CreateSwitch("AllowCollectionCreation", BindingMode.Default);
            collectionCreationSwitch.SetBinding(IsEnabledProperty, ReadOnlyInverse());
            AddSwitchRow("Allow collection creation when offline", collectionCreationSwitch);

            var autoIncrementSwitch = CreateSwitch("UseAutoIncrement", BindingMode.Default);
            autoIncrementSwitch.SetBinding(IsEnabledProperty, ReadOnlyInverse());
            AddSwitchRow("Auto increment after taking photo", autoIncrementSwitch);

            var incrementBothSwitch = CreateSwitch("IncrementStartAndEndDepth", BindingMode.Default);
            incrementBothSwitch.SetValue(Bi.ndProperty, "IsEnabled And(UseAutoIncrement, !SettingsReadOnly)");
            AddSwitchRow("Increment both start and end depths", incrementBothSwitch);

            AddHeader("Sync");
            var preventCreateSwitch = CreateSwitch("PreventCreateCloudCollections", BindingMode.Default);
            preventCreateSwitch.SetBinding(IsEnabledProperty, ReadOnlyInverse());
            AddSwitchRow("Collection must exist in cloud before upload", preventCreateSwitch);

            var cloudCollectionsSwitch = CreateSwitch("UseCloudCollections", BindingMode.Default);
            cloudCollectionsSwitch.SetBinding(IsEnabledProperty, ReadOnlyInverse());
            AddSwitchRow("Get a list of collections from the cloud", cloudCollectionsSwitch);

            var keepPhotosLabel = new Label { Style = (Style)Resource("headerLabel") };
            keepPhotosLabel.SetValue(Bi.ndProperty, "Text 'Keep ' + KeepSyncedPhotoCountDisplay + ' Synced Photos'");
            keepPhotosLabel.Text = "Camera";
            settingsLayout.Children.Add(keepPhotosLabel);

            var keepPhotosSlider = new Slider();
            keepPhotosSlider.Maximum = 5000d;
            keepPhotosSlider.Minimum = 100d;
            keepPhotosSlider.SetValue(Bi.ndProperty, "Value KeepSyncedPhotoCount");
            keepPhotosSlider.SetBinding(IsEnabledProperty, ReadOnlyInverse());
            settingsLayout.Children.Add(keepPhotosSlider);

            var cleanupButton = new Button { Text = "Cleanup Images" };
            cleanupButton.SetBinding(Button.CommandProperty, new Binding("CleanupCommand"));
            cleanupButton.WidthRequest = 140d;
            settingsLayout.Children.Add(cleanupButton);

            var scrollView = new ScrollView { Content = settingsLayout };

            var rootLayout = new StackLayout();
            rootLayout.Children.Add(scrollView);

            var cleanupLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0d, -80d, 0d, 50d)
            };
            cleanupLayout.SetBinding(IsVisibleProperty, new Binding("CleanupShow"));
            cleanupLayout.BackgroundColor = Color.White;

            var cleanupLabel = new Label();
            cleanupLabel.SetBinding(Label.TextProperty, new Binding("CleanupMessage"));
            cleanupLabel.HorizontalTextAlignment = TextAlignment.Center;
            cleanupLabel.HeightRequest = 30d;
            cleanupLabel.FontSize = 18d;
            cleanupLayout.Children.Add(cleanupLabel);

            rootLayout.Children.Add(cleanupLayout);

            Content = rootLayout;
        }
    }
}
