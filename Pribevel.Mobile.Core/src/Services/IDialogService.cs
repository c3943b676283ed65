/*
 * Opens a titled dialog with accept and cancel labels, cancel defaulting to "Cancel", yielding a
 * bool.
 */
using System.Threading.Tasks;

namespace Pribevel.Mobile.Core.Services
{
    public interface IDialogService
    {
        Task<bool> OpenDialog(string title, string message, string accept, string cancel = "Cancel");
    }
}
