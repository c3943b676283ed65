/*
 * Code-behind for the collection edit page: focus starts on the name entry whenever the page
 * appears, and completing that entry moves focus to the max-depth entry.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MvvmCross.Forms.Presenters.Attributes;
using Pribevel.Mobile.Core.ViewModels;
using Pribevel.Mobile.Core.Controls;

namespace Pribevel.Mobile.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxContentPagePresentationAttribute(Title = "Edit Collection")]
    public partial class EditCollectionPage : BaseContentPage<EditCollectionViewModel>
    {
		public EditCollectionPage()
        {
            InitializeComponent();
		}

		protected override void OnAppearing()
        {
			base.OnAppearing();

			// Focus is set on every appearance, so coming back to the page also returns the cursor
			// to the name field.
			entryName.Focus();
		}

		void entryName_Completed(object sender, System.EventArgs e)
		{
			entryMaxDepth.Focus();
		}
    }
}
