/*
 * Holds the selected collection in memory for code sharing this instance.
 */
using Pribevel.Mobile.Core.Models;

namespace Pribevel.Mobile.Core.Services
{
    public class SelectedCollectionService : ISelectedCollectionService
    {
        public SelectedCollection SelectedCollection { get; set; }
    }
}
