/*
 * Converts metadata of type P to and from LocalImageMetaDataValues under a DefinitionKey, and
 * serializes either form for the web: P to a string, values to an object.
 */
using static Pribevel.Store.Models.LocalImageMetaData;
using System.Threading.Tasks;

namespace Pribevel.Store.Metadata
{
    public interface IMetadataSerializer <P>
    {
        string DefinitionKey { get; }

        Task<P> FromMetadataValuesAsync(LocalImageMetaDataValues values);

        Task<LocalImageMetaDataValues> ToMetaDataValueAsync(P metadata);

        Task<string> SerializeToWebAsync(P metadata);

        Task<object> SerializeToWebAsync(LocalImageMetaDataValues values);
    }
}
