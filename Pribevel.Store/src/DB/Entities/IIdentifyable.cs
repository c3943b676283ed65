/*
 * Gives entities a string Id marked as the SQLite primary key, plus a string UserId.
 */
using SQLite;

namespace Pribevel.Store.DB.Entities
{
    internal interface IIdentifyable
    {
        [PrimaryKey]
        string Id { get; set; }
        string UserId { get; set; }
    }
}
