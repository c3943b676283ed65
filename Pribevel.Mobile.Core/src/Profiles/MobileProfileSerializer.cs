/*
 * Turns profile JSON into a MobileProfile and back, and hands both directions to the v1 adapter.
 * Deserialize accepts only text whose top-level "version" value equals the adapter's version code.
 * Blank text, any other version, or any exception gives null instead of throwing. The UserContext
 * set here is passed through so the loaded profile can be validated.
 */
using System;
using System.Threading.Tasks;
using Pribevel.Mobile.Core.Profiles.Serializers;
using Pribevel.Profiles;
using Pribevel.Shared.IO;
using Newtonsoft.Json.Linq;

namespace Pribevel.Mobile.Core.Profiles
{
	public class MobileProfileSerializer : IProfileSerializer<MobileProfile>
	{
		public static MobileProfileSerializer Current { get; private set; } = new MobileProfileSerializer();
		public UserContext UserContext { get; set; }

		public async Task<MobileProfile> Deserialize(string jsonText)
		{
			try
			{
				if (!string.IsNullOrWhiteSpace(jsonText))
				{
					var jobject = JObject.Parse(jsonText);
					if (jobject.ContainsKey("version") && jobject["version"].ToString() == MobileProfileAdapterv1.VersionCode)
					{
						return await MobileProfileAdapterv1.ConvertFrom(jsonText, UserContext);
					}
				}

				return null;
			}
			catch (Exception)
			{
				return null;
			}
		}

		public async Task<string> Serialize(MobileProfile profile)
		{
			return await MobileProfileAdapterv1.ConvertTo(profile);
		}
	}
}
