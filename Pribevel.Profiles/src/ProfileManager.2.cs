/*
 * Stores profiles of any BaseProfile type as JSON rows in one SQLite table and tracks which user
 * is active on the device. Every read and write goes through
 * ThreadSafeSQLiteProfileDatabase.Enqueue, which runs queued database calls one after another. On
 * top of that, semaphores keep saves, active-user changes and profile selection from interleaving.
 * Profiles become JSON either through a caller-supplied IProfileSerializer or through Json.NET
 * directly, and each form is read back by the matching overload. The active user id is copied into
 * the device-settings profile of type U after user changes. Events report user changes,
 * global-settings saves and every profile save.
 */
using System;
using System.Threading;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Pribevel.Shared.IO;
using Pribevel.Telemetry;
using Pribevel.Utils;
using Pribevel.Profiles.Exceptions;
using Pribevel.Profiles.Models;

namespace Pribevel.Profiles
{
    /// <summary>
    /// This is the main profile class. It is responsible for loading and saving profiles from the persistence layer
    /// It has the notion of an active user, which can be set through the Profile class member tied to the device
    /// A master profile exists at the top of the profile chain, which is always loaded and is independent of the active user
    /// </summary>
    public class ProfileManager<G, U> : IProfileManager<G, U>
        where G : BaseProfile, new()
        where U : BaseUserProfile, new()
    {

        /// <summary>
        /// Event that fires when the current user changes
        /// Handler:
        /// void GlobalManager_ActiveUserChanged(object sender, ValueChangedEventArgs<Guid> e)
        /// {
        ///     var userId = e.NewValue;
        /// }
        /// 
        /// Attach handler:
        /// GlobalProfileManager.ActiveUserChanged += GlobalManager_ActiveUserChanged;
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<Guid>> ActiveUserChanged;


        /// <summary>
        /// Event that fires when the global settings change
        /// Handler:
        /// void GlobalManager_GlobalSettingsChanged(object sender, ValueChangedEventArgs<G> e)
        /// {
        ///     var settings = e.NewValue;
        /// }
        /// 
        /// Attach handler:
        /// GlobalProfileManager.GlobalSettingsChanged += GlobalManager_GlobalSettingsChanged;
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<G>> GlobalSettingsChanged;

        /// <summary>
        /// Fires when a profile has been saved
        /// </summary>
        public event EventHandler<IBaseProfile> ProfileSaved;

        /// <summary>
        /// Serialises every write: both SaveProfileAsync overloads, SaveUserSettingsAsync and
        /// UpdateProfileVisiblity. SemaphoreSlim is not reentrant, so none of these may call
        /// another of them while holding it.
        /// </summary>
        readonly SemaphoreSlim m_LockSaveUserProfile = new SemaphoreSlim(1,1);

        /// <summary>
        /// A semaphore used to prevent multiple local copies of a profile from existing at once
        /// Only one copy of a profile should be used at a time to prevent them from being out of sync
        /// </summary>
        readonly SemaphoreSlim m_LockSelectProfile = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Guards the check and update of runningUserId in SetActiveUserAsync. It is released
        /// before any profile is returned, so events and metabase writes run outside it.
        /// </summary>
        readonly SemaphoreSlim m_LoadActiveUser = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Shared per database path through ThreadSafeSQLiteProfileDatabases. Its Enqueue runs each
        /// queued call on its own and hands the result back as a task.
        /// </summary>
        readonly ThreadSafeSQLiteProfileDatabase m_Database;
        /// <summary>
        /// Name given to profiles that CreateInstance creates on demand.
        /// </summary>
        readonly string m_DefaultProfileName;
        /// <summary>
        /// When false, lookups for a missing user or profile end in a ProfileException or null
        /// instead of a newly saved profile.
        /// </summary>
        readonly bool m_CreateDefaultProfiles;
        /// <summary>
        /// TypeNameHandling.All writes $type entries, so paths that go through the exact
        /// BaseProfile type or the cast to G can restore the concrete class. Null members are left
        /// out of the JSON.
        /// </summary>
        readonly JsonSerializerSettings _settings = new JsonSerializerSettings {
            TypeNameHandling = TypeNameHandling.All,
            TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple,
            NullValueHandling = NullValueHandling.Ignore,
            Formatting = Formatting.None };

        /// <summary>
        /// Key strings of the last user found by SetActiveUserAsync and of the first read-only
        /// global profile seen; Guid.Empty.ToKey() means none has been recorded.
        /// </summary>
        private string runningUserId = Guid.Empty.ToKey(), runningGlobalProfileId = Guid.Empty.ToKey();

        /// <summary>
        /// Built by ProfileManagerInstance.CreateDatabaseInstance with the cached database for the
        /// file path.
        /// </summary>
        internal ProfileManager(ThreadSafeSQLiteProfileDatabase database, bool createDefaultProfiles, string defaultProfileName = "General")
        {
            m_Database = database;
            m_DefaultProfileName = defaultProfileName;
            m_CreateDefaultProfiles = createDefaultProfiles;
        }

        /// <summary>
        /// Gets a value indicating whether the profile should filter by the active user.
        /// </summary>
        public bool FilterByActiveUser { get; set; } = true;

        /// <summary>
        /// Gets the active user id.
        /// </summary>
        /// <value>The active user identifier.</value>
        public Guid ActiveUserId { get; private set; } = Guid.Empty;


        /// <summary>
        /// Writes the active user id into the device settings before closing. The close step nulls
        /// the SQLite connection, so any query queued after it fails.
        /// </summary>
        public async Task DisposeAsync()
        {
            await this.UpdateMetabaseAsync();
            await this.m_Database.Enqueue(d =>
            {
                d.Dispose();
                return Task.FromResult(true);
            }
            );
        }
        
        /// <summary>
        /// Sets the globally active user
        /// 
        /// The profile for the selected user will be loaded and returned.
        /// If a profile does not exist for the selected user and no default profiles are created, a ProfileException will be thrown.
        /// </summary>
        /// <param name="id"></param>
        public async Task<P> SetActiveUserAsync<P>(Guid id, IProfileSerializer<P> serializer) 
            where P : BaseProfile, new()
        {
            // Tracks whether this call still holds m_LoadActiveUser, so the finally block releases
            // it exactly once, including after the early release below.
            bool locked = false;
            SerializedProfile item = null;

            try
            {
                await m_LoadActiveUser.WaitAsync();
                locked = true;

                // This branch is taken when the id matches the last user found, and also for
                // Guid.Empty before any user is found, because runningUserId starts as its key.
                // The profile is then read by the serializer-less overload, so it must be Json.NET
                // compatible.
                if(runningUserId.CompareTo(id.ToKey()) == 0)
                {
                    m_LoadActiveUser.Release();
                    locked = false;

                    return await GetProfileByIdAsync<P>(Guid.Parse(runningUserId));
                }

                // Looks the row up across all owners; runningUserId only changes when a row is
                // found.
                item = await this.m_Database.Enqueue(d => d.GetSerializedProfileByIdAsync(this.ActiveUserId, false, id));
                runningUserId = item?.Id ?? runningUserId;
            }
            finally
            {
                if(locked)
                    m_LoadActiveUser.Release();
            }
            
            // When a row is found, the id becomes active and ActiveUserChanged fires first; the
            // metabase is then updated only for a writable profile.
            if (item != null)
            {
                var oldProfileId = this.ActiveUserId;
                this.ActiveUserId = id;
                
                ActiveUserChanged?.Invoke(this, new ValueChangedEventArgs<Guid>(oldProfileId, this.ActiveUserId));
                
                if (!item.ReadOnly)
                {
                    await this.UpdateMetabaseAsync();
                }

                return await serializer.Deserialize(item.JsonText);
            }
            else if (m_CreateDefaultProfiles)
            {
                // A null serializer stops here, before ActiveUserId or runningUserId change.
                if(serializer == null)
                {
                    throw new Exception("No default constructor for type: " + typeof(P).Name);
                }

                var oldUserId = this.ActiveUserId;
                this.ActiveUserId = id;
                runningUserId = id.ToKey();

                ActiveUserChanged?.Invoke(this, new ValueChangedEventArgs<Guid>(oldUserId, this.ActiveUserId));

                // Saves a new P with the requested id and m_DefaultProfileName through the
                // serializer.
                var created = await this.CreateInstance(id, this.m_DefaultProfileName, false, serializer);
                await this.UpdateMetabaseAsync();
                return created;
            }
            else
            {
                // The metabase is still rewritten with the unchanged ActiveUserId before the
                // ProfileException propagates.
                await this.UpdateMetabaseAsync();
                throw new ProfileException($"Could not find profile for {typeof(P)} profile with Id '{id}'");
            }
        }

        /// <summary>
        /// Copies ActiveUserId into the stored device-settings profile. When no such row exists it
        /// does nothing, so no settings row is created here.
        /// </summary>
        async Task UpdateMetabaseAsync()
        {
            var metabase = await this.GetUserSettingsAsync();
            if (metabase == null)
                return;
            metabase.ActiveUserId = this.ActiveUserId;
            await this.SaveUserSettingsAsync(metabase);
        }

        /// <summary>
        /// Blocks on the queued lookup with .Result. The global profile is the row keyed by
        /// Guid.Empty, and only a read-only row is deserialised; otherwise a fresh G is returned.
        /// The first read-only row's id is cached, and later calls that find no read-only row
        /// return a new G carrying that cached id.
        /// </summary>
        public G GetGlobalSettings()
        {
            if (runningGlobalProfileId.CompareTo(Guid.Empty.ToKey()) == 0)
            {
                var globalProfile = this.m_Database.Enqueue(d => d.GetSerializedProfileByIdAsync(Guid.Empty, false, Guid.Empty)).Result;
                if (globalProfile != null && globalProfile.ReadOnly)
                {
                    runningGlobalProfileId = globalProfile.Id;
                    return (G)JsonConvert.DeserializeObject(globalProfile.JsonText, _settings);
                }

                return new G();
            }
            else
            {
                var storedGlobalProfile = this.m_Database.Enqueue(d => d.GetSerializedProfileByIdAsync(Guid.Empty, false, Guid.Empty)).Result;
                if (storedGlobalProfile != null && storedGlobalProfile.ReadOnly)
                {
                    return (G)JsonConvert.DeserializeObject(storedGlobalProfile.JsonText, _settings);
                }

                var glob = new G();
                glob.Id = Guid.Parse(runningGlobalProfileId);
                return glob;
            }
        }

        /// <summary>
        /// Same lookup as GetGlobalSettings, but it does not block and does not touch the cached
        /// id. A missing or writable row yields new G(), never null.
        /// </summary>
        public async Task<G> GetGlobalSettingsAsync()
        {
            var globalProfile = await this.m_Database.Enqueue(d => d.GetSerializedProfileByIdAsync(Guid.Empty, false, Guid.Empty));
            if (globalProfile != null && globalProfile.ReadOnly)
            {
                return (G)JsonConvert.DeserializeObject(globalProfile.JsonText, _settings);
            }
            
            return new G();
        }

        /// <summary>
        /// Saving through SaveProfileAsync also raises ProfileSaved. GlobalSettingsChanged then
        /// gets a null old value because the previous settings are never loaded.
        /// </summary>
        public async Task<G> SaveGlobalSettingsAsync(G settings)
        {
            await SaveProfileAsync(settings);

            GlobalSettingsChanged?.Invoke(this, new ValueChangedEventArgs<G>(null, settings));

            return settings;
        }

        /// <summary>
        /// Blocking twin of GetUserSettingsAsync, used by the synchronous SelectedProfile; it waits
        /// on the queued lookup with GetResult.
        /// </summary>
        public U GetUserSettingsSync()
        {
            // The property is cleared here and restored in finally. The query itself passes false,
            // so the settings row is found whichever user owns it.
            var filterByActiveUser = this.FilterByActiveUser;
            try
            {
                this.FilterByActiveUser = false;

                var taskOfProfile = this.m_Database.Enqueue(d =>
                {
                    return d.GetSerializedProfileByNameAsync(this.ActiveUserId, false, ProfileManagerConstants.DEVICE_SETTINGS);
                });

                var profile = taskOfProfile.ConfigureAwait(false).GetAwaiter().GetResult();
                if (profile != null)
                {
                    // Plain Json.NET deserialisation, matching the form SaveUserSettingsAsync
                    // writes.
                    var settings = JsonConvert.DeserializeObject<U>(profile.JsonText);

                    return settings;
                }

                return null;
            }
            finally
            {
                this.FilterByActiveUser = filterByActiveUser;
            }
        }

        /// <summary>
        /// Gets the application settings that are configured once per device.
        /// </summary>
        public async Task<U> GetUserSettingsAsync()
        {
            var filterByActiveUser = this.FilterByActiveUser;
            try
            {
                this.FilterByActiveUser = false;

                var profile = await m_Database.Enqueue(d =>
                {
                    return d.GetSerializedProfileByNameAsync(this.ActiveUserId, false, ProfileManagerConstants.DEVICE_SETTINGS);
                });

                if (profile != null)
                {
                    var settings = JsonConvert.DeserializeObject<U>(profile.JsonText);

                    return settings;
                }

                // Null, not a new U, when no settings row exists; UpdateMetabaseAsync relies on
                // this to skip its save.
                return null;
            }
            finally
            {
                this.FilterByActiveUser = filterByActiveUser;
            }
        }

        /// <summary>
        /// Saves the profile, creating a new profile if one does not exist
        /// </summary>
        /// <param name="settings"></param>
        public async Task<U> SaveUserSettingsAsync(U settings)
        {
            try
            {
                await m_LockSaveUserProfile.WaitAsync();
                // The row is saved by update-or-insert on settings.Id, stamped with the current
                // ActiveUserId as owner. Hidden is copied, while the ReadOnly column keeps its
                // false default.
                await this.m_Database.Enqueue(d => d.SaveSerializedProfileAsync(this.ActiveUserId, settings.ProfileType, new SerializedProfile
                {
                    Id = settings.Id.ToKey(),
                    Hidden = settings.Hidden,
                    Name = settings.Name,
                    JsonText = JsonConvert.SerializeObject(settings)
                }));

                // ProfileSaved is raised while m_LockSaveUserProfile is still held, so a handler
                // that blocks on another save through this manager would wait forever.
                this.ProfileSaved?.Invoke(this, settings);

                return settings;
            }
            finally
            {
                m_LockSaveUserProfile.Release();
            }
        }

        /// <summary>
        /// Selects the master profile with the specified id and notifies the wrapping layer that it was loaded.
        /// 
        /// The profile chain for the selected profile will be loaded if not already present and cached
        /// </summary>
        /// <param name="id"></param>
        public async Task<P> SelectProfileByIdAsync<P>(Guid id, IProfileSerializer<P> serializer)
            where P : BaseProfile, new()
        {
            // m_LockSelectProfile covers only the lookup and deserialisation; the default-creation
            // fallback below runs after it is released.
            await this.m_LockSelectProfile.WaitAsync();

            P selected = null;

            try
            {
                // Honours FilterByActiveUser, so with filtering on, a profile owned by another
                // user is treated as missing.
                var userItem = await this.m_Database.Enqueue(d => d.GetSerializedProfileByIdAsync(ActiveUserId, FilterByActiveUser, id));
                if (userItem != null)
                {
                    var item = await serializer.Deserialize(userItem.JsonText);
                    if (item != null)
                    {
                        selected = item;
                    }
                }
            }
            finally
            {
                this.m_LockSelectProfile.Release();
            }

            if (selected != null)
            {
                return selected;
            }

            else if (m_CreateDefaultProfiles)
            {
                // For the device-settings type, a new U is returned without being saved.
                if (typeof(P) == typeof(U))
                {
                    return (P)(object)new U();
                }
                else
                {
                    if (serializer == null)
                    {
                        throw new Exception("No default constructor for type: " + typeof(P).Name);
                    }

                    // Other types get a saved profile with the requested id and the default name.
                    return await this.CreateInstance(id, this.m_DefaultProfileName, false, serializer);
                }
            }

            // Null when nothing is stored and default creation is off.
            return null;
        }

        /// <summary>
        /// Dispatches on the type argument: G goes to GetGlobalSettings, U to GetUserSettingsSync,
        /// and any other type yields null.
        /// </summary>
        public P SelectedProfile<P>() where P : BaseProfile, new()
        {
            if (typeof(P) == typeof(G))
                return (P)(object)GetGlobalSettings();

            if (typeof(P) == typeof(U))
                return (P)(object)GetUserSettingsSync();

            return default(P);
        }

        /// <summary>
        /// Gets all profile chains matching the specified profile type
        /// </summary>
        /// <param name="serializer"></param>
        public async Task<List<P>> GetAllAsync<P>(IProfileSerializer<P> serializer)
            where P : BaseProfile, new()
        {
            var profiles = new List<P>();
            // Rows are saved under item.ProfileType, so they are found only if a freshly
            // constructed P reports the same value.
            var profileType = new P().ProfileType;
            // With FilterByActiveUser on, only rows owned by the active user come back. Each row
            // is deserialised in the order the query returns it, and a null from the serializer is
            // added as a null entry.
            var items = await this.m_Database.Enqueue(d =>  d.GetSerializedProfilesAsync(this.ActiveUserId, this.FilterByActiveUser, profileType));
            foreach (var item in items)
            {
                var profile = await serializer.Deserialize(item.JsonText);
                profiles.Add(profile);
            }

            return profiles;
        }

        /// <summary>
        /// Gets the specified profile by id
        /// </summary>
        /// <param name="id"></param>
        public async Task<P> GetProfileByIdAsync<P>(Guid id)
            where P : BaseProfile, new()
        {
            // The filter is switched off and restored in finally. The queued lambdas read the
            // property when the worker runs them, which is before the restore, so both lookups
            // below ignore the owner.
            var filterByActiveUser = this.FilterByActiveUser;
            this.FilterByActiveUser = false;
            
            try
            {
                // Only the exact BaseProfile type argument uses the type-name settings, so the
                // stored $type picks the concrete class. For this type, Guid.Empty selects the row
                // named GLOBAL_SETTINGS rather than the row keyed by Guid.Empty.
                if (typeof(P) == typeof(BaseProfile))
                {
                    var taskOfProfile = id == Guid.Empty
                        ? m_Database.Enqueue(d => d.GetSerializedProfileByNameAsync(this.ActiveUserId, FilterByActiveUser, ProfileManagerConstants.GLOBAL_SETTINGS))
                        : m_Database.Enqueue(d => d.GetSerializedProfileByIdAsync(Guid.Empty, FilterByActiveUser, id));

                    var result = await taskOfProfile;
                    if (result != null)
                    {
                        return (P)JsonConvert.DeserializeObject(result.JsonText, _settings);
                    }

                    return null;
                }

                var profile = await m_Database.Enqueue(d =>
                {
                    return d.GetSerializedProfileByIdAsync(this.ActiveUserId, FilterByActiveUser, id);
                });

                if (profile != null)
                {
                    // Any other type is read as plain JSON into P.
                    return JsonConvert.DeserializeObject<P>(profile.JsonText);
                }

                return null;
            }
            finally
            {
                this.FilterByActiveUser = filterByActiveUser;
            }
        }


        /// <summary>
        /// Gets the specified profile by id
        /// </summary>
        /// <param name="id"></param>
        public async Task<P> GetProfileByIdAsync<P>(Guid id, IProfileSerializer<P> serializer)
            where P : BaseProfile, new()
        {
            // Unlike the overload above, this keeps the current FilterByActiveUser, so with
            // filtering on, another user's profile comes back null.
            var res = await this.m_Database.Enqueue(d => d.GetSerializedProfileByIdAsync(this.ActiveUserId, FilterByActiveUser, id));
            if(res != null)
                return await serializer.Deserialize(res.JsonText);

            return null;
        }

        /// <summary>
        /// Saves the profile, creating a new profile if one does not exist
        /// </summary>
        /// <param name="item"></param>
        public async Task<P> SaveProfileAsync<P>(P item) 
            where P : BaseProfile, new()
        {
            try
            {
                await m_LockSaveUserProfile.WaitAsync();

                // Only the exact BaseProfile type argument writes $type names with _settings,
                // matching what GetProfileByIdAsync<BaseProfile> reads; other types are written as
                // plain JSON.
                if (typeof(P) == typeof(BaseProfile))
                {
                    // Save profile
                    await this.m_Database.Enqueue(d => d.SaveSerializedProfileAsync(this.ActiveUserId, item.ProfileType, new SerializedProfile
                    {
                        Id = item.Id.ToKey(),
                        Name = item.Name,
                        JsonText = JsonConvert.SerializeObject(item, Formatting.None, _settings)
                    }));
                }
                else
                {
                    // Only Id, Name and JsonText are filled here. SaveSerializedProfileAsync adds
                    // ProfileType and the active user as owner, and the ReadOnly and Hidden
                    // columns keep their false defaults.
                    await this.m_Database.Enqueue(d => d.SaveSerializedProfileAsync(this.ActiveUserId, item.ProfileType, new SerializedProfile
                    {
                        Id = item.Id.ToKey(),
                        Name = item.Name,
                        JsonText = JsonConvert.SerializeObject(item)
                    }));
                }
            }
            finally
            {
                m_LockSaveUserProfile.Release();
            }

            // Raised after the lock is released, and only when the save did not throw.
            this.ProfileSaved?.Invoke(this, item);

            return item;
        }

        /// <summary>
        /// Saves the profile, creating a new profile if one does not exist
        /// </summary>
        /// <param name="item"></param>
        public async Task<P> SaveProfileAsync<P>(P item, IProfileSerializer<P> serializer)
            where P : BaseProfile, new()
        {
            try
            {
                await m_LockSaveUserProfile.WaitAsync();

                // The async lambda makes the queue wait for both serialisation and the write, so
                // the serializer runs on the database worker while no other queued call can run.
                await this.m_Database.Enqueue(async d => await d.SaveSerializedProfileAsync(this.ActiveUserId, item.ProfileType, new SerializedProfile
                {
                    Id = item.Id.ToKey(),
                    Name = item.Name,
                    JsonText = await serializer.Serialize(item)
                }));
            }
            finally
            {
                m_LockSaveUserProfile.Release();
            }

            this.ProfileSaved?.Invoke(this, item);

            return item;
        }

        public async Task<bool> DeleteProfileAsync(Guid id)
        {
            var filterByActiveUser = this.FilterByActiveUser;
            try
            {
                this.FilterByActiveUser = false;
                // The query passes true itself, so only a row owned by the active user is deleted.
                // A missing or read-only row gives false.
                return await this.m_Database.Enqueue(d => d.DeleteSerializedProfileAsync(this.ActiveUserId, true, id));
            }
            finally
            {
                this.FilterByActiveUser = filterByActiveUser;
            }

        }

        public async Task<bool> UpdateProfileVisiblity(Guid id, bool hidden)
        {
            try
            {
                await m_LockSaveUserProfile.WaitAsync();
                // Looks the row up across all owners and rewrites it with only Hidden changed. It
                // returns false when no row matches.
                return await this.m_Database.Enqueue(d => d.UpdateSerializedProfileVisibilityAsync(this.ActiveUserId, false, id, hidden));
            }
            finally
            {
                m_LockSaveUserProfile.Release();
            }
        }

        public async Task<IEnumerable<P>> DownloadCloudProfiles<P>(IClient client, IProfileSerializer<P> serializer, string filter = null) where P : BaseProfile, new()
        {
            // Filtering is off while the downloaded profiles are stored, and each one is marked
            // read-only before it is saved.
            var filterByUser = this.FilterByActiveUser;
            this.FilterByActiveUser = false;

            var profileJson = await client.DownloadProfiles<P>(filter);
            var profiles = await this.AddJsonProfilesToStore(profileJson, serializer, true);

            this.FilterByActiveUser = filterByUser;

            return profiles;
        }

        public async Task<IEnumerable<P>> ImportJsonProfilesToStore <P>(string filePath, IProfileSerializer<P> serializer, bool readOnly = false) where P : BaseProfile, new()
        {
            // Reads the whole file synchronously, so a missing file throws before anything is
            // stored.
            var externalProfileJson = System.IO.File.ReadAllText(filePath);
            return await this.AddJsonProfilesToStore(externalProfileJson, serializer, readOnly);
        }

        /// <summary>
        /// Converts a series of profile JSON objects to internal profile objects and stores them in the local store.
        /// </summary>
        /// <param name="externalProfilesJson">External profiles json.</param>
        /// <typeparam name="P">The profile type parameter.</typeparam>
        public async Task<IEnumerable<P>> AddJsonProfilesToStore <P>(string externalProfilesJson, IProfileSerializer<P> serializer, bool readOnly = false) where P : BaseProfile, new()
        {
            // Expects a JSON array whose elements each carry a JsonText string. Two elements, for
            // example, give two Deserialize calls, two saves and two ProfileSaved events, and an
            // empty array returns an empty list.
            var profiles = JsonConvert.DeserializeObject<IEnumerable<dynamic>>(externalProfilesJson);

            var internalProfiles = new List<P>();

            foreach (var profile in profiles)
            {
                // The caller's serializer builds the object, but the save below uses the
                // serializer-less overload, so the row holds Json.NET output of that object.
                var internalProfile = await serializer.Deserialize((string)profile.JsonText);

                // The flag is set on the object, so it lands inside the stored JSON.
                internalProfile.ReadOnly = readOnly;

                await this.SaveProfileAsync(internalProfile);

                internalProfiles.Add(internalProfile);

            }
            
            return internalProfiles;

        }

        /// <summary>
        /// Builds a P with only its id, name and read-only flag set and saves it through the
        /// serializer; callers receive this same object.
        /// </summary>
        async Task<P> CreateInstance<P>(Guid profileId, string name, bool readonlyInstance, IProfileSerializer<P> serializer)
            where P : BaseProfile, new()
        {
            var newProfile = new P
            {
                Id = profileId,
                Name = name,
                ReadOnly = readonlyInstance
            };

            await this.SaveProfileAsync(newProfile, serializer);

            return newProfile;
        }
    }
}
