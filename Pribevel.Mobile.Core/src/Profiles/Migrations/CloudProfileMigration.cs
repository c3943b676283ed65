/*
 * Rewrites profile rows in the SerializedProfile table as database migration version 2. Migrate
 * reads every row once and rewrites each global-settings row in place. Then, for each
 * user-settings row, it picks one of that user's capture profiles and combines it with the user
 * row into a new user-settings row and a new MobileProfile row. Each new JSON document is built
 * with Json.NET by merging old documents, adding or renaming keys, and pruning keys that match no
 * property of SerializedProfilev1 or of the target type. Rows are saved by update-then-insert, and
 * the user's other capture profiles are deleted afterwards.
 */
using Pribevel.Mobile.Core.Models;
using Pribevel.Mobile.Core.Profiles.Migrations.Models;
using Pribevel.Mobile.Core.Profiles.Serializers;
using Pribevel.Profiles;
using Pribevel.Store.DB.Migrations;
using Pribevel.Utils;
using Pribevel.Utils.Helpers;
using Pribevel.Utils.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Text;

namespace Pribevel.Mobile.Core.Profiles.Migrations
{
    public class CloudProfileMigration : IDbMigration
    {
        /// <summary>
        /// ProfileType values that rows are matched against, always compared ignoring case; General
        /// is the capture profile name Migrate prefers.
        /// </summary>
        private const string _userSettingsProfileType = "--user--";
        private const string _globalSettingsProfileType = "--global--";
        private const string _captureProfileType = "CaptureProfile";
        private const string _defaultCaptureProfileName = "General";

        /// <summary>
        /// Used in BuildNewGlobalSettings to protect each decoded password before it is stored in
        /// the Users map.
        /// </summary>
        private readonly IDataProtectionService _dataProtectionService;

        /// <summary>
        /// One above InitialProfileMigration, which creates the table this migration reads and
        /// writes.
        /// </summary>
        public int Version => 2;
        public string Description => "Handle transition to cloud profile implementation, where much of the user settings and capture profile properties have swapped.";

        public CloudProfileMigration(IDataProtectionService dataProtectionService)
        {
            _dataProtectionService = dataProtectionService;
        }

        public void Migrate(SQLiteConnection connection)
        {
            // All rows are loaded into memory once, and every list below is filtered from this
            // snapshot, so rows saved or deleted during the loops never reappear in them.
            var profiles = connection.Table<SerializedProfilev1>().ToList();
            var userProfiles = GetUserProfiles(profiles);

            // Global settings have to change now
            var globalSettings = GetGlobalSettings(profiles);

            foreach(var g in globalSettings)
            {
                var newGlobalSettings = BuildNewGlobalSettings(g);
                SaveProfile(connection, newGlobalSettings);
            }

            foreach (var u in userProfiles)
            {
                // Capture profiles belong to a user when their UserId equals the user row's Id,
                // ignoring case.
                var captureProfiles = GetCaptureProfiles(profiles, u.Id);
                // Prefers the profile named General, otherwise the first one the query returned;
                // capture is null only when the user has no capture profiles.
                var capture = captureProfiles.FirstOrDefault(p => string.Equals(p.Name, _defaultCaptureProfileName, StringComparison.InvariantCultureIgnoreCase)) ?? captureProfiles.FirstOrDefault();

                var newUserSettings = BuildNewUserSettings(capture, u);
                var newMobileProfile = BuildNewMobileProfile(capture, u);

                // The mobile profile takes its Id from the chosen capture profile when there is
                // one, which is why that profile is left out of the deletions below.
                SaveProfile(connection, newMobileProfile);
                SaveProfile(connection, newUserSettings);

                // Only delete once we've saved our updated settings record
                foreach (var c in captureProfiles.Where(p => p.Id != capture?.Id))
                {
                    // When capture is null the list is empty, so nothing is deleted.
                    connection.Delete<SerializedProfilev1>(c.Id);
                }
            }
        }

        /// <summary>
        /// These three filters select from the in-memory list by ProfileType, ignoring case.
        /// </summary>
        private List<SerializedProfilev1> GetUserProfiles(List<SerializedProfilev1> profiles)
        {
            return profiles.Where(p => string.Equals(p.ProfileType, _userSettingsProfileType, StringComparison.InvariantCultureIgnoreCase)).ToList();
        }

        private List<SerializedProfilev1> GetGlobalSettings(List<SerializedProfilev1> profiles)
        {
            return profiles.Where(p => string.Equals(p.ProfileType, _globalSettingsProfileType, StringComparison.InvariantCultureIgnoreCase)).ToList();
        }

        private List<SerializedProfilev1> GetCaptureProfiles(List<SerializedProfilev1> profiles, string userId)
        {
            return profiles.Where(p => string.Equals(p.ProfileType, _captureProfileType, StringComparison.InvariantCultureIgnoreCase) && string.Equals(p.UserId, userId, StringComparison.InvariantCultureIgnoreCase)).ToList();
        }

        /// <summary>
        /// LastUsername, LastRememberLogin and Users are each added only when absent. A row already
        /// in the new shape therefore passes through with only key pruning applied.
        /// </summary>
        private SerializedProfilev1 BuildNewGlobalSettings(SerializedProfilev1 oldGlobalSettings)
        {
            // Copies the password character by character into a SecureString and seals it
            // read-only before it goes to the protection service.
            SecureString StringToSecureString(string value)
            {
                var secureString = new SecureString();
                foreach (var s in value)
                {
                    secureString.AppendChar(s);
                }
                secureString.MakeReadOnly();

                return secureString;
            }

            // Merging into a new JObject leaves the old row's text untouched. JObject.Parse throws
            // on text that is not a JSON object, and the exception leaves Migrate.
            var settingsJson = new JObject();
            settingsJson.Merge(JObject.Parse(oldGlobalSettings.JsonText));

            // A key survives pruning if it names a property of SerializedProfilev1 or
            // GlobalSettings, ignoring case. jNewProperties is captured before the additions
            // below, so keys this method adds are never removal candidates.
            var prev_properties = typeof(SerializedProfilev1).GetProperties();
            var new_properties = typeof(GlobalSettings).GetProperties();
            var jNewProperties = settingsJson.Properties().ToList();

            // Takes the ActiveUsername value when present; otherwise LastUsername is null.
            if (settingsJson.ContainsKey("LastUsername") == false)
            {
                JToken lastUserName = null;

                if (settingsJson.ContainsKey("ActiveUsername"))
                {
                    lastUserName = settingsJson.Property("ActiveUsername").Value;
                }

                var jLastUsername = new JProperty("LastUsername", lastUserName);
                settingsJson.Add(jLastUsername);
            }

            // True only when ActiveEncryptedPassword exists and is non-blank; a missing key, null,
            // "" or "  " all give false.
            if (settingsJson.ContainsKey("LastRememberLogin") == false)
            {
                var lastLoggedIn = false;
                
                if (settingsJson.ContainsKey("ActiveEncryptedPassword") && !string.IsNullOrWhiteSpace(settingsJson.Property("ActiveEncryptedPassword").Value.Value<string>()))
                {
                    lastLoggedIn = true;
                }

                var jLastLoggedIn = new JProperty("LastRememberLogin", JToken.FromObject(lastLoggedIn));
                settingsJson.Add(jLastLoggedIn);
            }

            // Users maps username to UserCreds and is written even when empty. For example, it is
            // {} when any of the three Active keys is missing, the id is not a Guid, or the
            // password is blank.
            if (settingsJson.ContainsKey("Users") == false)
            {
                var userCredentials = new Dictionary<string, UserCreds>();

                if (settingsJson.ContainsKey("ActiveUserId") && settingsJson.ContainsKey("ActiveUsername") && settingsJson.ContainsKey("ActiveEncryptedPassword"))
                {
                    var activeUserId = settingsJson.Property("ActiveUserId");
                    var activeUsername = settingsJson.Property("ActiveUsername");
                    var encryptedPassword = settingsJson.Property("ActiveEncryptedPassword");

                    // A non-Guid id becomes Guid.Empty; an entry is added only when IsEmpty
                    // reports false and the password is non-blank.
                    if (!Guid.TryParse(activeUserId.Value.Value<string>(), out var userId))
                    {
                        userId = Guid.Empty;
                    }

                    var username = activeUsername.Value.Value<string>();
                    var password = encryptedPassword.Value.Value<string>();

                    if (!userId.IsEmpty() && !string.IsNullOrWhiteSpace(password))
                    {
                        // The stored text is decoded from Base64 to UTF-8, and only the protected
                        // form goes into Users. Invalid Base64 makes Convert.FromBase64String
                        // throw, and a null username makes Dictionary.Add throw.
                        password = Encoding.UTF8.GetString(Convert.FromBase64String(password));
                        
                        var u = new UserCreds
                        {
                            UserId = userId,
                            Credentials = _dataProtectionService.Protect(StringToSecureString(password))
                        };
                        userCredentials.Add(username, u);
                    }

                }

                var jUserCredentials = new JProperty("Users", JObject.FromObject(userCredentials));
                settingsJson.Add(jUserCredentials);
            }

            // Remove extraneous values
            for (int i = jNewProperties.Count - 1; i >= 0; i--)
            {
                var property = jNewProperties[i];

                if (prev_properties.Any(p => string.Equals(p.Name, property.Name, StringComparison.InvariantCultureIgnoreCase)) == false &&
                    new_properties.Any(p => string.Equals(p.Name, property.Name, StringComparison.InvariantCultureIgnoreCase)) == false)
                {
                    settingsJson.Remove(jNewProperties[i].Name);
                }
            }

            // Row metadata is copied unchanged, so SaveProfile's update hits the same primary key
            // and replaces the row.
            return new SerializedProfilev1
            {
                Id = oldGlobalSettings.Id,
                Name = oldGlobalSettings.Name,
                ReadOnly = oldGlobalSettings.ReadOnly,
                Hidden = oldGlobalSettings.Hidden,
                ProfileType = oldGlobalSettings.ProfileType,
                JsonText = settingsJson.ToString(Formatting.None),
                UserId = oldGlobalSettings.UserId
            };
        }

        /// <summary>
        /// The capture profile is merged first and the user row second, so on shared simple keys
        /// the user value wins, while nested objects are merged together.
        /// </summary>
        private SerializedProfilev1 BuildNewUserSettings(SerializedProfilev1 oldCaptureProfile, SerializedProfilev1 oldUserSettings)
        {
            var settingsJson = new JObject();

            // Check on capture profile in case we have none
            if (oldCaptureProfile != null)
            {
                settingsJson.Merge(JObject.Parse(oldCaptureProfile.JsonText));
            }

            settingsJson.Merge(JObject.Parse(oldUserSettings.JsonText));

            // In case capture profile is null now, that's okay.
            if (oldCaptureProfile == null)
            {
                // Without a capture profile, Target is filled from a freshly constructed
                // ImageryTarget.
                settingsJson["Target"] = JObject.Parse(JsonHelper.TrySerialize(new ImageryTarget(), Formatting.None));
            }

            // Pruning here keeps keys named by SerializedProfilev1 or UserSettings; the list is
            // taken after Target is set, so Target is pruned too if neither type has it.
            var prev_properties = typeof(SerializedProfilev1).GetProperties();
            var new_properties = typeof(UserSettings).GetProperties();
            var jProperties = settingsJson.Properties().ToList();

            // Remove extraneous values
            for (int i = jProperties.Count - 1; i >= 0; i--)
            {
                var property = jProperties[i];

                if (prev_properties.Any(p => string.Equals(p.Name, property.Name, StringComparison.InvariantCultureIgnoreCase)) == false &&
                    new_properties.Any(p => string.Equals(p.Name, property.Name, StringComparison.InvariantCultureIgnoreCase)) == false)
                {
                    settingsJson.Remove(jProperties[i].Name);
                }
            }

            // Runs after pruning, so SelectedProfiles must survive pruning first. Its
            // CaptureProfile entry moves to the MobileProfile key; JObject.Add throws if
            // MobileProfile already exists, and a non-object value makes the as-cast null, which
            // skips the block.
            if (settingsJson.ContainsKey("SelectedProfiles"))
            {
                var selectedProfiles = settingsJson["SelectedProfiles"] as JObject;
                if (selectedProfiles?.ContainsKey(_captureProfileType) == true)
                {
                    var profile = selectedProfiles[_captureProfileType];

                    selectedProfiles.Add("MobileProfile", profile);
                    selectedProfiles.Remove(_captureProfileType);
                }
            }

            return new SerializedProfilev1
            {
                Id = oldUserSettings.Id,
                Name = oldUserSettings.Name,
                ReadOnly = oldUserSettings.ReadOnly,
                Hidden = oldUserSettings.Hidden,
                ProfileType = oldUserSettings.ProfileType,
                JsonText = settingsJson.ToString(Formatting.None),
                UserId = oldUserSettings.UserId
            };
        }

        /// <summary>
        /// The merge order is the reverse of BuildNewUserSettings: user row first, capture profile
        /// second, so capture values win on shared simple keys.
        /// </summary>
        private SerializedProfilev1 BuildNewMobileProfile(SerializedProfilev1 oldCaptureProfile, SerializedProfilev1 oldUserSettings)
        {
            var settingsJson = new JObject();
            settingsJson.Merge(JObject.Parse(oldUserSettings.JsonText));
            
            // Check on capture profile in case we have none
            if (oldCaptureProfile != null)
            {
                settingsJson.Merge(JObject.Parse(oldCaptureProfile.JsonText));
            }

            // The flag is inverted under its new name; for example, CreateCloudCollections true
            // becomes OnlyUploadWhenCollectionExists false.
            if (settingsJson.ContainsKey("CreateCloudCollections"))
            {
                var oldProperty = settingsJson.Property("CreateCloudCollections");
                var newProperty = new JProperty("OnlyUploadWhenCollectionExists", !oldProperty.Value.Value<bool>());

                settingsJson.Remove(oldProperty.Name);
                settingsJson.Add(newProperty);
            }

            // Only save default interval if used
            if (settingsJson.ContainsKey("UseDefaultInterval") && settingsJson.ContainsKey("DefaultInterval") && !settingsJson.Property("UseDefaultInterval").Value.Value<bool>())
            {
                // The nulled value is skipped by NullValueHandling.Ignore during ToObject, so
                // MobileProfile keeps its own default for DefaultInterval.
                settingsJson["DefaultInterval"] = null;
            }

            // Pruning keeps keys named by SerializedProfilev1 or MobileProfile.
            var prev_properties = typeof(SerializedProfilev1).GetProperties();
            var new_properties = typeof(MobileProfile).GetProperties();
            var jProperties = settingsJson.Properties().ToList();

            // Remove extraneous values
            for (int i = jProperties.Count - 1; i >= 0; i--)
            {
                var property = jProperties[i];

                if (prev_properties.Any(p => string.Equals(p.Name, property.Name, StringComparison.InvariantCultureIgnoreCase)) == false &&
                    new_properties.Any(p => string.Equals(p.Name, property.Name, StringComparison.InvariantCultureIgnoreCase)) == false)
                {
                    settingsJson.Remove(jProperties[i].Name);
                }
            }

            // Base Mobile Profile values
            settingsJson["Id"]       = oldCaptureProfile?.Id ?? Guid.NewGuid().ToKey();
            // Id and these three values are written after pruning, so they always reach ToObject.
            // Name is always Local Settings, and ReadOnly and Hidden fall back to false without a
            // capture profile.
            settingsJson["Name"]     = "Local Settings";
            settingsJson["ReadOnly"] = oldCaptureProfile?.ReadOnly ?? false;
            settingsJson["Hidden"]   = oldCaptureProfile?.Hidden ?? false;

            // Keys with no MobileProfile member are ignored instead of throwing, and JSON nulls
            // leave the member's initial value in place.
            var serializer = JsonSerializer.CreateDefault(new JsonSerializerSettings
            {
                MissingMemberHandling = MissingMemberHandling.Ignore,
                NullValueHandling = NullValueHandling.Ignore,
            });

            var mp = settingsJson.ToObject<MobileProfile>(serializer);
            // Blocks on the asynchronous Serialize because Migrate returns void.
            var json = MobileProfileSerializer.Current.Serialize(mp).GetAwaiter().GetResult();

            // The row is typed by MobileProfile's class name and linked to the user-settings row
            // through UserId.
            return new SerializedProfilev1
            {
                Id = mp.Id.ToKey(),
                Name = mp.Name,
                ReadOnly = mp.ReadOnly,
                Hidden = mp.Hidden,
                ProfileType = typeof(MobileProfile).Name,
                JsonText = json,
                UserId = oldUserSettings.Id
            };
        }

        /// <summary>
        /// Update matches on the Id primary key and returns the number of rows changed; zero means
        /// no row has that Id, so the profile is inserted instead.
        /// </summary>
        private void SaveProfile(SQLiteConnection connection, SerializedProfilev1 serializedProfile)
        {
            var ret = connection.Update(serializedProfile);
            if (ret == 0)
            {
                connection.Insert(serializedProfile);
            }
        }
    }
}
