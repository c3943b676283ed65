using System.Threading.Tasks;
using Xamarin.Forms;

namespace Pribevel.Mobile.Core.Services
{
    /// <summary>
    /// Asks the user to confirm through an alert on the current main page.
    /// </summary>
    public class DialogService : IDialogService
    {
        public Task<bool> OpenDialog(string title, string message, string accept, string cancel = "Cancel")
        {
            return Device.InvokeOnMainThreadAsync(() => Application.Current.MainPage.DisplayAlert(title, message, accept, cancel));
        }
    }
}
