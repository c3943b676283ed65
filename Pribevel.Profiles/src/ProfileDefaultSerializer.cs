using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Pribevel.Profiles
{
    /// <summary>
    /// Plain JsonConvert round trip, for profile types that need no nested serializers.
    /// </summary>
    public class ProfileDefaultSerializer<P> : IProfileSerializer<P> where P : BaseProfile, new()
    {
        public Task<P> Deserialize(string jsonText)
        {
            return Task.FromResult(JsonConvert.DeserializeObject<P>(jsonText));
        }

        public Task<string> Serialize(P profile)
        {
            return Task.FromResult(JsonConvert.SerializeObject(profile));
        }
    }
}
