/*
 * Converts one profile type to and from the JSON text stored in a profile row.
 */
using System.Threading.Tasks;

namespace Pribevel.Profiles {
    public interface IProfileSerializer<P> where P : BaseProfile, new()
    {
        Task<P> Deserialize(string jsonText);
        Task<string> Serialize(P profile);
    }
}
