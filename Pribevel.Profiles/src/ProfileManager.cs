/*
 * Keeps profiles, per-user settings and one global settings record in a SQLite-backed store and
 * tracks which profile of each type is selected for the active user. Every database call is
 * wrapped in a lambda handed to dbWorker.Enqueue, which passes in the database and returns the
 * lambda's result as a task. SetActiveUserAsync must run first: until ActiveUserId is set, reads
 * return empty or throw and writes return default. Selection lives in memory in _selectedProfiles
 * and is also written into the user settings record, so a later SetActiveUserAsync can restore it.
 * Saves and imports refresh the in-memory selection when they touch the selected profile's id.
 */
using Pribevel.Shared.IO;
using Pribevel.Telemetry;
using Pribevel.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Pribevel.Profiles
{
    internal class ProfileManager<G, U> : IProfileManager<G, U> where G : BaseProfile, new () where U : BaseUserProfile, new()
    {
        /// <summary>
        /// Every read and write below goes through this worker's Enqueue.
        /// </summary>
        private readonly ThreadSafeSQLiteProfileDatabase dbWorker;
        /// <summary>
        /// Name looked up as the fallback profile, and used when a default profile is created.
        /// </summary>
        private readonly string _defaultProfileName = "General";
        private readonly bool _createDefaultProfiles;

        public event EventHandler<ValueChangedEventArgs<Guid>> ActiveUserChanged;
        /// <summary>
        /// Fixed id used both as the owner key and as the record id of the global settings record.
        /// </summary>
        private Guid globalSettingsId = new Guid ("d9acdb61-97b1-4178-91b1-82b058310817");
        private readonly string globalSettingsProfileType = "--global--";
        private readonly string userSettingsProfileType = "--user--";
        private readonly string globalSettingsName = "Global";
        /// <summary>
        /// Cache filled by the first global settings read and replaced by a save with the same Id.
        /// </summary>
        private G globalProfile;
        /// <summary>
        /// Cache of the active user's settings; SetActiveUserAsync sets it, and
        /// GetUserSettingsForUserAsync sets it only when it creates a fresh settings object.
        /// </summary>
        private U userProfile;
        /// <summary>
        /// Currently selected profile per profile type, keyed by the short type name
        /// (typeof(P).Name); a value may be null when nothing is selected.
        /// </summary>
        private readonly ConcurrentDictionary<string, IBaseProfile> _selectedProfiles = new ConcurrentDictionary<string, IBaseProfile>();
        /// <summary>
        /// Passed through to every database query.
        /// </summary>
        public bool FilterByActiveUser { get; set; } = true;



        public event EventHandler<ValueChangedEventArgs<G>> GlobalSettingsChanged;
        public event EventHandler<IBaseProfile> ProfileSaved;


        public ProfileManager(ThreadSafeSQLiteProfileDatabase dbWorker, bool createDefaultProfiles, string defaultProfileName = "General")
        {
            this.dbWorker = dbWorker;
            _createDefaultProfiles = createDefaultProfiles;
            _defaultProfileName = defaultProfileName;
        }
        public async Task DisposeAsync()
        {
            // Awaits a no-op queued item before disposing, so the dispose waits until that item
            // has run.
            await dbWorker.Enqueue(db => Task.FromResult(true));
            dbWorker.Dispose();
        }

        public Guid ActiveUserId { get; private set; }

        /// <summary>
        /// Order matters: the user id is switched first so the queued reads use it, settings are
        /// stored in userProfile before SelectProfileByIdAsync, because that method reads settings
        /// from the cache and would otherwise save the selection into the previous user's settings.
        /// </summary>
        public async Task<P> SetActiveUserAsync<P>(Guid newUserId, IProfileSerializer<P> serializer) where P : BaseProfile, new()
        {
            var oldUserId = ActiveUserId;
            if (oldUserId != newUserId)
            {
                ActiveUserId = newUserId;
            }
            var settings = await this.GetUserSettingsForUserAsync(this.ActiveUserId);
            // Settings can be null when deserialization failed; with no stored selection the id is
            // Guid.Empty and no lookup is made.
            var selectedProfileId = ((BaseUserProfile)settings)?.GetSelectedProfile(typeof(P).Name) ?? Guid.Empty;
            var selectedProfile = !selectedProfileId.IsEmpty() ? await GetProfileByIdAsync(selectedProfileId, serializer) : null;
            if (selectedProfile == null || selectedProfile.Id.IsEmpty())
            {
                var profiles = await this.GetAllAsync(serializer);
                // Fallback when the stored id is missing or its record cannot be read: the first
                // profile whose Name equals _defaultProfileName.
                selectedProfile = profiles?.Where(p => p.Name == this._defaultProfileName).FirstOrDefault();
            }
            if(selectedProfile == null && this._createDefaultProfiles)
            {
                var defaultProfile = new P()
                {
                    Id = Guid.NewGuid(),
                    Name = this._defaultProfileName
                };
                // SaveProfileAsync returns null when no user is active, so selectedProfile can
                // still be null here.
                selectedProfile = await this.SaveProfileAsync<P>(defaultProfile, serializer);
            }
            this.userProfile = settings;
            // Runs even when nothing was found, in which case Guid.Empty is stored as the
            // selection.
            await this.SelectProfileByIdAsync(selectedProfile == null ? Guid.Empty : selectedProfile.Id, serializer);

            if (oldUserId != newUserId)
            {
                // Raised only when the id actually changed; calling again with the same id reloads
                // the selection without an event.
                this.ActiveUserChanged?.Invoke(this, new ValueChangedEventArgs<Guid>(oldUserId, newUserId));
            }

            return this.SelectedProfile<P>();
        }

        /// <summary>
        /// Stores the profile loaded for id, or null for Guid.Empty, as the selection for type P,
        /// then persists the id in the user settings. Throws if no active user and no cached
        /// settings exist, because GetUserSettingsAsync does.
        /// </summary>
        public async Task<P> SelectProfileByIdAsync<P>(Guid id, IProfileSerializer<P> serializer) where P : BaseProfile, new()
        {
            P newSelectedProfile = id.IsEmpty() ? null : await GetProfileByIdAsync(id, serializer);
            // Previous selection is read before the overwrite so the telemetry event can report
            // both the old and new profile.
            this._selectedProfiles.TryGetValue(typeof(P).Name, out IBaseProfile prevProfile);
            var result = _selectedProfiles.AddOrUpdate(typeof(P).Name, newSelectedProfile, (oldId, oldValue) => newSelectedProfile);

            var settings = await GetUserSettingsAsync();
            settings.SetSelectedProfile(typeof(P).Name, id);
            await SaveUserSettingsAsync(settings);

            TelemetryLogger.Instance?.LogEvent("Profile.Changed", new Dictionary<string, string> {
                { "ProfileType", typeof(P).Name },
                { "PreviousProfileId", prevProfile?.Id.ToKey() },
                { "PreviousProfileName", prevProfile?.Name },
                { "ProfileId", newSelectedProfile?.Id.ToKey() },
                { "ProfileName", newSelectedProfile?.Name },
            });

            return this.SelectedProfile<P>();
        }


        public P SelectedProfile<P>() where P : BaseProfile, new()
        {
            _selectedProfiles.TryGetValue(typeof(P).Name, out IBaseProfile selectedProfile);
            // Returns null when nothing is selected or the stored entry is not a P.
            return selectedProfile as P;
        }

        public Task<List<P>> GetAllAsync<P>(IProfileSerializer<P> serializer) where P : BaseProfile, new()
        {
            var activeUserId = ActiveUserId;
            return this.dbWorker.Enqueue(async (db) =>
            {
                if (activeUserId.IsEmpty())
                {
                    return new List<P>();
                }
                // Profiles whose deserialization fails come back as null from DeserializeProfile
                // and are dropped by the "is P" filter.
                var result = (await db.GetSerializedProfilesAsync(activeUserId, FilterByActiveUser, typeof(P).Name))
                                .Select(p => this.DeserializeProfile(p, serializer).GetAwaiter().GetResult())
                                .Where(p => p is P)
                                .ToList();
                return result;
            });
        }
        public Task<P> GetProfileByIdAsync<P>(Guid id) where P : BaseProfile, new()
        {
            return GetProfileByIdAsync<P>(id, new ProfileDefaultSerializer<P>());
        }
        public Task<P> GetProfileByIdAsync<P>(Guid id, IProfileSerializer<P> serializer) where P : BaseProfile, new()
        {
            // Captured before enqueuing so the queued work uses the user active at call time even
            // if the active user changes before it runs; the other methods capture it the same
            // way.
            var activeUserId = ActiveUserId;
            return this.dbWorker.Enqueue(async (db) =>
            {
                if (activeUserId.IsEmpty())
                {
                    throw new ArgumentException("Invalid user id.");
                }
                var serializedProfile = await db.GetSerializedProfileByIdAsync(activeUserId, FilterByActiveUser, id);
                // Yields null when no record matches or its JSON cannot be deserialized.
                return await this.DeserializeProfile(serializedProfile, serializer);
            });
        }

        public Task<P> SaveProfileAsync<P>(P item) where P : BaseProfile, new()
        {
            return this.SaveProfileAsync(item, new ProfileDefaultSerializer<P>());
        }
        public Task<P> SaveProfileAsync<P>(P item, IProfileSerializer<P> serializer) where P : BaseProfile, new()
        {
            // Checked before enqueuing, so this throws to the caller rather than inside the queued
            // work.
            if(serializer == null)
            {
                throw new ArgumentException("Serializer not provided");
            }
            var activeUserId = ActiveUserId;
            return this.dbWorker.Enqueue(async (db) =>
            {
                if (activeUserId.IsEmpty())
                {
                    return default(P);
                }
                var record = await db.GetSerializedProfileByIdAsync(activeUserId, FilterByActiveUser, item.Id);
                // A read-only record already stored under this id cannot be overwritten.
                if(record!=null && record.ReadOnly)
                { 
                    throw new Exceptions.ProfileException("Profile is read-only.");
                }

                this._selectedProfiles.TryGetValue(typeof(P).Name, out IBaseProfile selectedProfile);
                if (selectedProfile != null && item.Id == selectedProfile.Id)
                {
                    // Keeps the in-memory selection pointing at the saved instance when the saved
                    // profile is the selected one.
                    this._selectedProfiles.AddOrUpdate(typeof(P).Name, item, (oldId, oldValue) => item);
                }


                // The new record does not set ReadOnly, so saving writes it with the property's
                // default value.
                record = new Models.SerializedProfile
                {
                    Id = item.Id.ToKey(),
                    Name = item.Name,
                    JsonText = await serializer.Serialize(item)
                };
                await db.SaveSerializedProfileAsync(activeUserId, typeof(P).Name, record);
                // The Id is read back from the record after saving, so the item ends up with
                // whatever key the record holds.
                item.Id = new Guid(record.Id);
                // ProfileSaved is raised on a thread-pool task that is not awaited, so handlers
                // may run after this method has returned.
                Task.Run(() =>
                {
                    this.ProfileSaved?.Invoke(this, item);
                });
                return item;
            });
        }


        public Task<bool> DeleteProfileAsync(Guid id)
        {
            var activeUserId = ActiveUserId;
            // User settings are stored with the user id as their record id, so this rejects
            // deleting the active user's own settings record; the check throws before anything is
            // queued.
            if (activeUserId == id)
            {
                throw new ArgumentException("Cannot delete user.");
            }

            return this.dbWorker.Enqueue(async (db) =>
            {
                if(activeUserId.IsEmpty())
                {
                    return false;
                }
                return await db.DeleteSerializedProfileAsync(activeUserId, FilterByActiveUser, id);
            });
        }
        public Task<bool> UpdateProfileVisiblity(Guid id, bool hidden)
        {
            var activeUserId = ActiveUserId;         

            return this.dbWorker.Enqueue(async (db) =>
            {
                if (activeUserId.IsEmpty())
                {
                    return false;
                }
                return await db.UpdateSerializedProfileVisibilityAsync(activeUserId, FilterByActiveUser, id, hidden);
            });
        }

        /// <summary>
        /// Returns null for a null record or on any exception, which is logged. Id, Name, ReadOnly
        /// and Hidden always come from the record's columns, overriding whatever the JSON
        /// contained.
        /// </summary>
        private async Task<P> DeserializeProfile<P>(Models.SerializedProfile serializedProfile, IProfileSerializer<P> serializer) where P : BaseProfile, new()
        {
            if (serializedProfile != null)
            {
                try
                {
                    var result = await serializer.Deserialize(serializedProfile.JsonText);
                    if (result != null)
                    {
                        result.Id = new Guid(serializedProfile.Id);
                        result.Name = serializedProfile.Name;
                        result.ReadOnly = serializedProfile.ReadOnly;
                        result.Hidden = serializedProfile.Hidden;
                    }
                    return result;
                }
                catch (Exception exp)
                {
                    TelemetryLogger.Instance?.LogException(exp, new Dictionary<string, string>
                    {
                        { "profileId", serializedProfile?.Id },
                        { "profileType", serializedProfile?.ProfileType },
                        { "profileName", serializedProfile?.Name },
                        { "profileJsonText", serializedProfile?.JsonText },
                        { "serializer", serializer?.GetType()?.Name },

                    });
                }
            }
            return null;
        }

        /// <summary>
        /// Blocks on the queued read when nothing is cached; later calls return the cached
        /// instance.
        /// </summary>
        public G GetGlobalSettings()
        {
            if (globalProfile != null)
            {
                return globalProfile;
            }
            return this.dbWorker.Enqueue(async (db) =>
            {
                globalProfile = await this.ReadGlobalSettingsFromDatabase(db, globalSettingsId);
                return globalProfile;
            }).GetAwaiter().GetResult();
        }
        public Task<G> GetGlobalSettingsAsync()
        {
            if (globalProfile != null)
            {
                return Task.FromResult(globalProfile);
            }
            return this.dbWorker.Enqueue(async (db) =>
            {
                globalProfile = await this.ReadGlobalSettingsFromDatabase(db, globalSettingsId);
                return globalProfile;
            });
        }
        public Task<G> SaveGlobalSettingsAsync(G settings)
        {
            // The cache is replaced only when the incoming settings carry the same Id as the
            // cached one.
            if(globalProfile != null && settings.Id == globalProfile.Id)
            {
                globalProfile = settings;
            }
            return this.dbWorker.Enqueue(async (db) =>
            {
                // Read before the write so GlobalSettingsChanged can report the previous value.
                var oldSettings = await this.ReadGlobalSettingsFromDatabase(db, this.globalSettingsId);
                var item = new Models.SerializedProfile
                {
                    Id = this.globalSettingsId.ToKey(),
                    Name = this.globalSettingsName,
                    JsonText = JsonConvert.SerializeObject(settings)
                };
                // A result of zero from the save is treated as failure and throws.
                if (await db.SaveSerializedProfileAsync(this.globalSettingsId, this.globalSettingsProfileType, item) == 0)
                {
                    throw new InvalidOperationException("Profile not saved");
                }

                // The global settings always end up with globalSettingsId, whatever Id they
                // carried in.
                settings.Id = this.globalSettingsId;

                // Raised on an unawaited thread-pool task, like ProfileSaved.
                Task.Run(() =>
                {
                    this.GlobalSettingsChanged?.Invoke(this, new ValueChangedEventArgs<G>(oldSettings, settings));
                });
                
                return settings;
            });
        }
        /// <summary>
        /// Looks the record up with settingsId as both owner and id; a missing record or one whose
        /// ProfileType is not "--global--" yields a new G carrying only that Id.
        /// </summary>
        private async Task<G> ReadGlobalSettingsFromDatabase(Pribevel.Profiles.SQLiteProfileDatabase db, Guid settingsId)
        {
            Models.SerializedProfile serializedProfile = await db.GetSerializedProfileByIdAsync(settingsId, FilterByActiveUser, settingsId);
            if (serializedProfile == null || serializedProfile.ProfileType != this.globalSettingsProfileType)
            {
                return new G
                {
                    Id = settingsId
                };
            }
            return await this.DeserializeProfile(serializedProfile, new ProfileDefaultSerializer<G>());
        }


        /// <summary>
        /// Throws until userProfile has been filled.
        /// </summary>
        public U GetUserSettingsSync()
        {
            if(userProfile != null)
            {
                return userProfile;
            }
            else
            {
                throw new ArgumentException("No active user set.");
            }
        }

        /// <summary>
        /// Returns the cache when set; otherwise throws if no user is active, before anything is
        /// queued, and else loads from the database.
        /// </summary>
        public Task<U> GetUserSettingsAsync()
        {
            if (userProfile != null)
            {
                return Task.FromResult(userProfile);
            }
            else if (ActiveUserId.IsEmpty())
            {
                throw new ArgumentException("Active user not set.");
            }
            return GetUserSettingsForUserAsync(ActiveUserId);
        }
        private Task<U> GetUserSettingsForUserAsync(Guid userId)
        {
            return this.dbWorker.Enqueue(async (db) =>
            {
                var serializedProfile = await db.GetSerializedProfileByIdAsync(userId, FilterByActiveUser, userId);
                // An empty id, a missing record or a record of another type yields a fresh U with
                // only the Id set, and that object becomes the cached userProfile; a record that
                // deserializes is returned without being cached.
                if (userId.IsEmpty() || serializedProfile == null || serializedProfile.ProfileType != this.userSettingsProfileType)
                {
                    userProfile = new U
                    {
                        Id = userId
                    };
                    return this.userProfile;
                }
                return await this.DeserializeProfile(serializedProfile, new ProfileDefaultSerializer<U>());
            });
        }


        public Task<U> SaveUserSettingsAsync(U settings)
        {
            // As with global settings, the cache is replaced only on a matching Id.
            if (userProfile != null && settings.Id == userProfile.Id)
            {
                userProfile = settings;
            }
            var activeUserId = ActiveUserId;
            return this.dbWorker.Enqueue(async (db) =>
            {
                if(activeUserId.IsEmpty())
                {
                    return default(U);
                }
                var item = new Models.SerializedProfile
                {
                    Id = activeUserId.ToKey(),
                    Name = settings.Name,
                    JsonText = JsonConvert.SerializeObject(settings),
                    ProfileType = typeof(U).Name
                };
                // Settings always take the active user's id, which is also the record id, so the
                // lookup in GetUserSettingsForUserAsync finds them.
                settings.Id = activeUserId;
                // Saved under the "--user--" type, which is the ProfileType
                // GetUserSettingsForUserAsync checks for.
                await db.SaveSerializedProfileAsync(activeUserId, this.userSettingsProfileType, item);

                return settings;
            });
        }

        /// <summary>
        /// Returns an empty sequence when the session is invalid or the request does not succeed;
        /// downloaded profiles are always stored as read-only.
        /// </summary>
        public async Task<IEnumerable<P>> DownloadCloudProfiles<P>(IClient client, IProfileSerializer<P> serializer, string filter = null) where P : BaseProfile, new()
        {
            if (await client.IsSessionValid())
            {
                var profilesRequest = await client.GetProfiles(filter);
                if (profilesRequest.Code == Pribevel.Shared.IO.ResultCode.Success)
                {
                    var result = await AddJsonProfilesToStore(profilesRequest.Value, serializer, true);

                    TelemetryLogger.Instance?.LogEvent("Profile.DownloadCloudProfiles", new Dictionary<string, string>
                    {
                        { "jsonText", profilesRequest.Value },
                        { "serializer", serializer?.GetType()?.Name }
                    });
                    return result;
                }
            }
            return Enumerable.Empty<P>();
        }

        public async Task<IEnumerable<P>> ImportJsonProfilesToStore<P>(string filePath, IProfileSerializer<P> serializer, bool readOnly = false) where P : BaseProfile, new()
        {
            // A missing file yields an empty sequence; read or import errors are logged and
            // rethrown.
            if (File.Exists(filePath))
            {
                try
                {
                    using (StreamReader sr = new StreamReader(filePath))
                    {
                        var jsonText = sr.ReadToEnd();
                        var result = await AddJsonProfilesToStore(jsonText, serializer, readOnly);

                        TelemetryLogger.Instance?.LogEvent("Profile.ImportJsonProfiles", new Dictionary<string, string>
                        {
                            { "filePath",  filePath },
                            { "jsonText", jsonText },
                            { "serializer", serializer?.GetType()?.Name }
                        });
                        return result;
                    }
                }
                catch (Exception ex)
                {
                    TelemetryLogger.Instance?.LogException(ex,  new Dictionary<string, string>
                    {
                        { "filePath",  filePath },
                        { "serializer", serializer?.GetType()?.Name }
                    });
                    throw;
                }
            }
            return Enumerable.Empty<P>();
        }

        /// <summary>
        /// Expects an object with a "profiles" array whose entries carry "id", "name" and
        /// "definition"; the definition's JSON text is stored as the profile body. JObject.Parse
        /// throws on text that is not a JSON object.
        /// </summary>
        public async Task<IEnumerable<P>> AddJsonProfilesToStore<P>(string externalProfilesJson, IProfileSerializer<P> serializer, bool readOnly = false) where P : BaseProfile, new()
        {
            var settings = new JsonSerializerSettings();
            settings.MissingMemberHandling = MissingMemberHandling.Ignore;
            settings.NullValueHandling = NullValueHandling.Ignore;
            var json = JObject.Parse(externalProfilesJson);
            if (json == null)
            {
                return null;
            }

            var tasks = new List<Task<bool>>();
            var results = new List<P>();
            // Each entry is queued as a separate work item, so one bad entry does not stop the
            // others.
            foreach (var profileDefinition in json["profiles"].Select(p => (JObject)p).ToList())
            {
                var activeUserId = ActiveUserId;
                tasks.Add(dbWorker.Enqueue(async (db) =>
                {
                    if (activeUserId.IsEmpty())
                    {
                        return false;
                    }

                    try
                    {
                        // A missing or malformed id, name or definition throws here and lands in
                        // the catch, which logs and skips the entry.
                        var id = new Guid(profileDefinition["id"].ToString());
                        var name = profileDefinition["name"].ToString();
                        var profileType = typeof(P).Name;
                        var jsonText = profileDefinition["definition"].ToString();

                        var record = new Models.SerializedProfile
                        {
                            Id = id.ToKey(),
                            Name = name,
                            JsonText = jsonText,
                            ReadOnly = readOnly
                        };
                        await db.SaveSerializedProfileAsync(activeUserId, profileType, record);

                        // The result is rebuilt from the stored record, so its Id, Name and Hidden
                        // come from the record just as on a normal read.
                        var result = await DeserializeProfile(record, serializer);
                        if(result != null)
                        {
                            result.ReadOnly = readOnly;
                            this._selectedProfiles.TryGetValue(typeof(P).Name, out IBaseProfile selectedProfile);
                            if (selectedProfile != null && id == selectedProfile.Id)
                            {
                                this._selectedProfiles.AddOrUpdate(typeof(P).Name, result, (oldId, oldValue) => result);
                            }
                        }
                        // Added even when deserialization returned null, so the returned list can
                        // contain nulls.
                        results.Add(result);
                        return true;
                    }
                    catch (Exception exp)
                    {
                        TelemetryLogger.Instance?.LogException(exp, new Dictionary<string, string>
                        {
                            { "externalProfilesJson", externalProfilesJson },
                            { "serializer", serializer?.GetType()?.Name }

                        });
                        return false;
                    }
                }));
            }
            // The boolean results are not inspected; the method returns once every queued entry
            // has finished.
            await Task.WhenAll(tasks.ToArray());
            return results;
        }
    }

}
