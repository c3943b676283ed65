/*
 * Menu page in the master pane that asks for an issue description when the support button is
 * clicked and passes the text to the view model's send-support command.
 */
using System.Threading.Tasks;
using Pribevel.Mobile.Core.Controls;
using Pribevel.Mobile.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Pribevel.Mobile.Core.Views
{
    [MvxMasterDetailPagePresentation(MasterDetailPosition.Master)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPage : BaseContentPage<MenuViewModel>
    {
        public MenuPage()
        {
            InitializeComponent();
        }

        private void SupportButton_Clicked(object sender, System.EventArgs e)
        {
            // The task is not awaited, so the handler returns while the prompt is still open.
            GenerateSupport();
        }

        public async Task GenerateSupport()
        {
            string text = await DisplayPromptAsync(title: "Send Support Package", message: "Describe your issue", accept: "Send", cancel: "Cancel", placeholder: "Error");

            // DisplayPromptAsync returns null on Cancel; an empty entry is still sent.
            if (text == null)
            {
                return;
            }
            else
            {
                await ViewModel.SendSupportCommand.ExecuteAsync(text);
            }
        }
    }
}
