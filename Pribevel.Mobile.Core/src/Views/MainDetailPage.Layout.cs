/*
 * Builds the main detail page in code: a full-page image list, a hidden collection options panel,
 * and a bottom bar with target and photo controls, all bound by property-name strings to
 * MainDetailViewModel. InitializeComponent first installs a page-level converter and then calls
 * the Create* helpers, each of which returns a finished subtree that it places in a shared Grid.
 * Every style and converter is looked up through GetStaticResource, which checks the page's own
 * resources before the application's. Three controls are kept in fields so they stay reachable
 * after construction.
 */
using Pribevel.Mobile.Core.Behaviors;
using Pribevel.Mobile.Core.Controls;
using Pribevel.Mobile.Core.Converters;
using Pribevel.Mobile.Core.ViewModels;
using MvvmCross.Forms.Bindings;
using Xamarin.Forms;

namespace Pribevel.Mobile.Core.Views
{
    public partial class MainDetailPage : BaseContentPage<MainDetailViewModel>
    {
        /// <summary>
        /// Assigned in InitializeComponent, so it is null until that runs; it is the same instance
        /// that fills both rows and both columns of the page grid.
        /// </summary>
        private CollectionView listView;
        /// <summary>
        /// Assigned inside CreatePhotoFrame, so it is set only after CreateMainBar has run.
        /// </summary>
        private TakePhotoButton takePhotoButton;
        /// <summary>
        /// Assigned inside CreateTargetFrame; its children come from the ImageTypes binding, not
        /// from code here.
        /// </summary>
        private StackLayout listViewImageType;

        /// <summary>
        /// Replaces the page's Resources with a dictionary that holds only the landscape converter.
        /// This must happen before CreateMainBar, which resolves that key from the page dictionary.
        /// Later children are drawn over earlier ones, so the options panel and the main bar sit on
        /// top of the list. The grid has two columns and two rows, a Star row above an Auto row.
        /// The list spans all four cells, the options panel sits in row 0, and the main bar sits in
        /// row 1, overlapping the bottom of the list.
        /// </summary>
        private void InitializeComponent()
        {
            Resources = new ResourceDictionary
            {
                { "landscapeBooleanToGridLengthConverter", new BooleanToGridLengthConverter() }
            };

            NavigationPage.SetTitleView(this, CreateTitleView());

            var imageListGrid = new Grid();
            imageListGrid.Style = GetStaticResource<Style>("imageListGrid");
            var tapOther = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tapOther.SetBinding(TapGestureRecognizer.CommandProperty, "TapOtherCommand");
            imageListGrid.GestureRecognizers.Add(tapOther);
            imageListGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            imageListGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            imageListGrid.ColumnDefinitions.Add(new ColumnDefinition());
            imageListGrid.ColumnDefinitions.Add(new ColumnDefinition());

            listView = new CollectionView();
            Grid.SetRowSpan(listView, 2);
            Grid.SetColumnSpan(listView, 2);
            listView.SetBinding(ItemsView.ItemsSourceProperty, "ImageItems");
            listView.ItemsLayout = LinearItemsLayout.Vertical;
            listView.ItemSizingStrategy = ItemSizingStrategy.MeasureFirstItem;
            listView.ItemsUpdatingScrollMode = ItemsUpdatingScrollMode.KeepScrollOffset;
            listView.ItemTemplate = new DataTemplate(CreateImageItemTemplate);
            imageListGrid.Children.Add(listView);

            imageListGrid.Children.Add(CreateOptionsLayout());
            imageListGrid.Children.Add(CreateMainBar());

            Content = imageListGrid;
        }

        /// <summary>
        /// Lays out the navigation title in three columns: a sized-to-content collection button, a
        /// Star column holding the image count, and a fixed 46-unit column for the options toggle.
        /// </summary>
        private Grid CreateTitleView()
        {
            var titleGrid = new Grid();
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(46) });

            var collectionButton = new Button();
            collectionButton.Style = GetStaticResource<Style>("navigationButtonLeft");
            // The button text is CollectionName passed through the application-level
            // upperCaseConverter, since the page dictionary does not hold that key.
            collectionButton.SetBinding(Button.TextProperty, new Binding("CollectionName", converter: GetStaticResource<IValueConverter>("upperCaseConverter")));
            collectionButton.SetBinding(Button.CommandProperty, "ChangeCollectionCommand");
            titleGrid.Children.Add(collectionButton);

            // EndAndExpand pushes the count and its suffix to the right edge of the Star column,
            // next to the options button.
            var imageCountLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            Grid.SetColumn(imageCountLayout, 1);
            var imageCountLabel = new Label();
            imageCountLabel.SetBinding(Label.TextProperty, "ImageCount");
            imageCountLabel.Style = GetStaticResource<Style>("navigationLabelRight");
            imageCountLayout.Children.Add(imageCountLabel);
            // The count and its suffix are separate labels, so only the number is bound and the
            // suffix text stays fixed.
            var photosLabel = new Label { Text = " Photos" };
            photosLabel.Style = GetStaticResource<Style>("navigationLabelRight");
            imageCountLayout.Children.Add(photosLabel);
            titleGrid.Children.Add(imageCountLayout);

            var optionsButton = new Button();
            Grid.SetColumn(optionsButton, 2);
            optionsButton.Style = GetStaticResource<Style>("collectionOptionsButton");
            optionsButton.SetValue(Button.ImageProperty, new FileImageSource { File = "more_vert_white_small.png" });
            // The toggle is hidden when HasCollection is false, so the options panel cannot be
            // opened without a collection.
            optionsButton.SetBinding(VisualElement.IsVisibleProperty, "HasCollection");
            optionsButton.SetBinding(Button.CommandProperty, "ToggleOptionsCommand");
            titleGrid.Children.Add(optionsButton);

            return titleGrid;
        }

        /// <summary>
        /// Returns the collection options panel, shown only while ShowOptions is true. It sits in
        /// row 0 and spans both columns, above the list.
        /// </summary>
        private StackLayout CreateOptionsLayout()
        {
            var optionsLayout = new StackLayout();
            Grid.SetColumnSpan(optionsLayout, 2);
            optionsLayout.SetBinding(VisualElement.IsVisibleProperty, "ShowOptions");
            // Zero spacing stacks the buttons with no gaps between them.
            optionsLayout.Spacing = 0d;

            // This style has no key, so adding it to the panel's Resources makes it an implicit
            // style. It applies to every Button inside the panel, which is why the two buttons
            // below set no Style of their own. Its colours come from the page or application
            // resources at build time.
            var optionButtonStyle = new Style(typeof(Button));
            optionButtonStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0d) });
            optionButtonStyle.Setters.Add(new Setter { Property = Button.PaddingProperty, Value = new Thickness(20d) });
            optionButtonStyle.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = 200d });
            optionButtonStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = GetStaticResource<object>("PribevelSecondary") });
            optionButtonStyle.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = GetStaticResource<object>("PribevelSecondaryText") });
            optionButtonStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.End });
            optionButtonStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Start });
            optionButtonStyle.Setters.Add(new Setter { Property = Button.CornerRadiusProperty, Value = 0 });
            optionsLayout.Resources = new ResourceDictionary { optionButtonStyle };

            var editButton = new Button { Text = "Edit Collection" };
            editButton.SetBinding(Button.CommandProperty, "EditCollectionCommand");
            // Both buttons also bind IsEnabled to HasCollection, which disables them when no
            // collection is selected.
            editButton.SetBinding(VisualElement.IsEnabledProperty, "HasCollection");
            optionsLayout.Children.Add(editButton);

            var deleteButton = new Button { Text = "Delete Collection" };
            deleteButton.SetBinding(Button.CommandProperty, "DeleteCollectionCommand");
            deleteButton.SetBinding(VisualElement.IsEnabledProperty, "HasCollection");
            optionsLayout.Children.Add(deleteButton);

            return optionsLayout;
        }

        /// <summary>
        /// Builds the bottom bar in row 1 of the page grid. It has three columns: column 0 is left
        /// empty, and columns 1 and 2 hold the target and photo frames.
        /// </summary>
        private Grid CreateMainBar()
        {
            var mainBar = new Grid();
            Grid.SetRow(mainBar, 1);
            Grid.SetColumnSpan(mainBar, 2);

            var landscapeColumn = new ColumnDefinition();
            // The empty first column gets its width from IsLandscape through the page-local
            // converter. Changing that width changes how much space the two frames share. This
            // lookup is why Resources must be set before this method runs.
            landscapeColumn.SetBinding(ColumnDefinition.WidthProperty, new Binding("IsLandscape", converter: GetStaticResource<IValueConverter>("landscapeBooleanToGridLengthConverter")));
            mainBar.ColumnDefinitions.Add(landscapeColumn);
            mainBar.ColumnDefinitions.Add(new ColumnDefinition());
            mainBar.ColumnDefinitions.Add(new ColumnDefinition());

            mainBar.Children.Add(CreateTargetFrame());
            mainBar.Children.Add(CreatePhotoFrame());

            return mainBar;
        }

        /// <summary>
        /// Builds the target frame as a four-row grid. The context menu sits in row 0, the image
        /// type name in row 1, the folder button in the Star row 2, and the imagery type name in
        /// row 3.
        /// </summary>
        private Frame CreateTargetFrame()
        {
            var targetFrame = new Frame();
            Grid.SetColumn(targetFrame, 1);
            targetFrame.Style = GetStaticResource<Style>("mainBarButtonFrame");

            var targetGrid = new Grid { RowSpacing = 0d };
            targetGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            targetGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            targetGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            targetGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var tapTarget = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            // Tapping anywhere on the grid runs the same GoToSelectedTargetCommand as the button,
            // so the labels also act as a tap target.
            tapTarget.SetBinding(TapGestureRecognizer.CommandProperty, "GoToSelectedTargetCommand");
            targetGrid.GestureRecognizers.Add(tapTarget);

            var targetMenu = new StackLayout();
            targetMenu.Style = GetStaticResource<Style>("mainBarContextMenu");
            targetMenu.SetBinding(VisualElement.IsVisibleProperty, "ShowTargetButtonOptions");
            // The menu items are generated by BindableLayout, one child per element of ImageTypes,
            // each built by CreateImageTypeTemplate.
            listViewImageType = new StackLayout();
            listViewImageType.SetBinding(BindableLayout.ItemsSourceProperty, "ImageTypes");
            BindableLayout.SetItemTemplate(listViewImageType, new DataTemplate(CreateImageTypeTemplate));
            targetMenu.Children.Add(listViewImageType);
            var targetDivider = new BoxView();
            targetDivider.Style = GetStaticResource<Style>("mainBarContextDivider");
            targetMenu.Children.Add(targetDivider);
            targetGrid.Children.Add(targetMenu);

            var imageTypeLabel = new Label();
            Grid.SetRow(imageTypeLabel, 1);
            imageTypeLabel.Style = GetStaticResource<Style>("photoLabel");
            imageTypeLabel.SetBinding(Label.TextProperty, "ImageTypeName");
            targetGrid.Children.Add(imageTypeLabel);

            var targetButton = new ImageButton();
            Grid.SetRow(targetButton, 2);
            targetButton.Style = GetStaticResource<Style>("fillAndCenterImageButton");
            targetButton.Source = ImageSource.FromFile("folder_white_med.png");
            targetButton.Aspect = Aspect.AspectFit;
            targetButton.SetBinding(ImageButton.CommandProperty, "GoToSelectedTargetCommand");
            targetButton.VerticalOptions = LayoutOptions.CenterAndExpand;
            // A short press on the button runs GoToSelectedTargetCommand, and a long press runs
            // ShowTargetButtonOptionsCommand, which the menu's ShowTargetButtonOptions visibility
            // binding depends on.
            var targetLongPress = new LongPressImageButtonBehaviour();
            targetLongPress.SetBinding(LongPressImageButtonBehaviour.CommandProperty, "ShowTargetButtonOptionsCommand");
            targetButton.Behaviors.Add(targetLongPress);
            targetGrid.Children.Add(targetButton);

            var imageryTypeLabel = new Label();
            Grid.SetRow(imageryTypeLabel, 3);
            imageryTypeLabel.Style = GetStaticResource<Style>("photoLabel");
            imageryTypeLabel.SetBinding(Label.TextProperty, "ImageryTypeName");
            targetGrid.Children.Add(imageryTypeLabel);

            targetFrame.Content = targetGrid;
            return targetFrame;
        }

        /// <summary>
        /// Builds the photo frame with the same four-row shape as the target frame. It holds a
        /// camera or gallery menu, the imagery name, the take-photo button, and a depth row that
        /// has two alternative layouts.
        /// </summary>
        private Frame CreatePhotoFrame()
        {
            var photoFrame = new Frame();
            Grid.SetColumn(photoFrame, 2);
            photoFrame.Style = GetStaticResource<Style>("mainBarButtonFrame");

            var photoGrid = new Grid { RowSpacing = 0d };
            photoGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            photoGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            photoGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            photoGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var photoMenu = new StackLayout();
            photoMenu.Style = GetStaticResource<Style>("mainBarContextMenu");
            photoMenu.SetBinding(VisualElement.IsVisibleProperty, "ShowPhotoButtonOptions");

            var cameraButton = new ImageButton();
            cameraButton.Style = GetStaticResource<Style>("mainBarContextImageButton");
            cameraButton.Source = ImageSource.FromFile("camera_white.png");
            cameraButton.SetBinding(ImageButton.CommandProperty, "ChangeCameraModeCommand");
            // Both menu buttons call ChangeCameraModeCommand; only the CommandParameter string,
            // internalCamera or gallery, tells them apart.
            cameraButton.CommandParameter = "internalCamera";
            photoMenu.Children.Add(cameraButton);

            var galleryButton = new ImageButton();
            galleryButton.Style = GetStaticResource<Style>("mainBarContextImageButton");
            galleryButton.Source = ImageSource.FromFile("collections_white.png");
            galleryButton.SetBinding(ImageButton.CommandProperty, "ChangeCameraModeCommand");
            galleryButton.CommandParameter = "gallery";
            photoMenu.Children.Add(galleryButton);

            var photoDivider = new BoxView();
            photoDivider.Style = GetStaticResource<Style>("mainBarContextDivider");
            photoMenu.Children.Add(photoDivider);
            photoGrid.Children.Add(photoMenu);

            var imageryLabel = new Label();
            Grid.SetRow(imageryLabel, 1);
            imageryLabel.Style = GetStaticResource<Style>("photoLabel");
            imageryLabel.SetBinding(Label.TextProperty, "ImageryName");
            photoGrid.Children.Add(imageryLabel);

            takePhotoButton = new TakePhotoButton();
            Grid.SetRow(takePhotoButton, 2);
            takePhotoButton.SetValue(TakePhotoButton.CameraProperty, "Test");
            takePhotoButton.SetValue(Button.ImageSourceProperty, ImageSource.FromFile("camera_white_med.png"));
            takePhotoButton.SetBinding(TakePhotoButton.HighlightProperty, "MaxDepthExceeded");
            // AllowTakePhoto is the inverse of ShowPhotoButtonOptions. While the camera or gallery
            // menu is open, the button does not allow taking a photo.
            takePhotoButton.SetBinding(TakePhotoButton.AllowTakePhotoProperty, new Binding("ShowPhotoButtonOptions", converter: GetStaticResource<IValueConverter>("inverseBooleanConverter")));
            takePhotoButton.SetBinding(TakePhotoButton.AlternativeCommandProperty, "EnableTakePhotoCommand");
            var photoLongPress = new LongPressButtonBehaviour();
            // A long press runs ShowPhotoButtonOptionsCommand, which opens the menu above and so
            // also flips AllowTakePhoto off.
            photoLongPress.SetBinding(LongPressButtonBehaviour.CommandProperty, "ShowPhotoButtonOptionsCommand");
            takePhotoButton.Behaviors.Add(photoLongPress);
            photoGrid.Children.Add(takePhotoButton);

            // depthsLayout and endOfHoleLayout both sit in row 3 of photoGrid and occupy the same
            // cell. Their Bi.ndProperty strings differ only by the leading ! before
            // MaxDepthExceeded.
            var depthsLayout = new StackLayout();
            Grid.SetRow(depthsLayout, 3);
            depthsLayout.Style = GetStaticResource<Style>("photoStackLayoutDepths");
            depthsLayout.Orientation = StackOrientation.Horizontal;
            depthsLayout.SetValue(Bi.ndProperty, "IsVisible !MaxDepthExceeded");

            var startDepthLabel = new Label();
            startDepthLabel.Style = GetStaticResource<Style>("photoLabel");
            startDepthLabel.SetBinding(Label.TextProperty, "StartDepth");
            depthsLayout.Children.Add(startDepthLabel);

            var intervalIcon = new SfImage();
            intervalIcon.Style = GetStaticResource<Style>("imageIntervalIconSmall");
            intervalIcon.SetValue(Image.SourceProperty, ImageSource.FromFile("arrow_forward_white.png"));
            // The arrow between start and end depth is shown only when HasStartOrEndDepth is true.
            intervalIcon.SetBinding(VisualElement.IsVisibleProperty, "HasStartOrEndDepth");
            intervalIcon.SetValue(View.MarginProperty, new Thickness(0d));
            depthsLayout.Children.Add(intervalIcon);

            var endDepthLabel = new Label();
            endDepthLabel.Style = GetStaticResource<Style>("photoLabel");
            endDepthLabel.SetBinding(Label.TextProperty, "EndDepth");
            depthsLayout.Children.Add(endDepthLabel);

            var maxDepthIcon = new SfImage();
            maxDepthIcon.Style = GetStaticResource<Style>("imageIntervalIconSmall");
            maxDepthIcon.SetValue(Image.SourceProperty, ImageSource.FromFile("more_vert_white_small.png"));
            // The icon and the max depth label both bind IsVisible to ShowMaxDepth, so they appear
            // and disappear together.
            maxDepthIcon.SetBinding(VisualElement.IsVisibleProperty, "ShowMaxDepth");
            depthsLayout.Children.Add(maxDepthIcon);

            var maxDepthLabel = new Label();
            maxDepthLabel.Style = GetStaticResource<Style>("photoLabel");
            maxDepthLabel.SetBinding(Label.TextProperty, "MaxDepth");
            maxDepthLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowMaxDepth");
            depthsLayout.Children.Add(maxDepthLabel);
            photoGrid.Children.Add(depthsLayout);

            var endOfHoleLayout = new StackLayout();
            Grid.SetRow(endOfHoleLayout, 3);
            endOfHoleLayout.Style = GetStaticResource<Style>("photoStackLayoutDepths");
            endOfHoleLayout.Orientation = StackOrientation.Horizontal;
            endOfHoleLayout.SetValue(Bi.ndProperty, "IsVisible MaxDepthExceeded");
            var endOfHoleLabel = new Label();
            endOfHoleLabel.Style = GetStaticResource<Style>("photoLabel");
            endOfHoleLabel.Text = "End of Hole";
            endOfHoleLayout.Children.Add(endOfHoleLabel);
            photoGrid.Children.Add(endOfHoleLayout);

            photoFrame.Content = photoGrid;
            return photoFrame;
        }

        /// <summary>
        /// Looks up a resource by key, first in the page's own Resources and then in
        /// Application.Current.Resources. The page dictionary holds only the landscape converter,
        /// so every other key here falls through to the application. If the stored value is not a
        /// T, the cast throws InvalidCastException. For example,
        /// GetStaticResource&lt;Style&gt;("photoLabel") misses the page dictionary and returns the
        /// application entry cast to Style.
        /// </summary>
        private T GetStaticResource<T>(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return (T)value;
            }

            // Uses the indexer rather than TryGetValue, so a key missing from both dictionaries is
            // not turned into a default value.
            return (T)Application.Current.Resources[key];
        }
    }
}
