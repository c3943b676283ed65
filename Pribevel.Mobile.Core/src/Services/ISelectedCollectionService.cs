using Pribevel.Mobile.Core.Models;

namespace Pribevel.Mobile.Core.Services
{
    public interface ISelectedCollectionService
    {
        /// <summary>
        /// The collection picked on the collections screen, read once by the screen that asked.
        /// </summary>
        SelectedCollection SelectedCollection { get; set; }
    }
}
