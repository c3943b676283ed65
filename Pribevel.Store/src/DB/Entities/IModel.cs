namespace Pribevel.Store.DB.Entities
{
    /// <summary>
    /// Marks the entity types that are stored as rows of the store database.
    /// </summary>
    internal interface IModel
    {
    }
}
