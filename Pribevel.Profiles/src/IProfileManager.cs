using System;
using System.Threading.Tasks;
using Pribevel.Shared.IO;
using System.Collections.Generic;

namespace Pribevel.Profiles
{
    /// <summary>
    /// Interface for the profile manager.
    /// </summary>
    public interface IProfileManager<G, U>
        where G: BaseProfile, new()
        where U: BaseUserProfile, new()
    {

        /// <summary>
        /// Fires when the active user profile changes
        /// </summary>
        event EventHandler<ValueChangedEventArgs<Guid>> ActiveUserChanged;

        /// <summary>
        /// Fires when the active global profile changes, i.e. the user has updated the global profile
        /// </summary>
        event EventHandler<ValueChangedEventArgs<G>> GlobalSettingsChanged;

        /// <summary>
        /// Fires when a profile has been saved
        /// </summary>
        event EventHandler<IBaseProfile> ProfileSaved;

        /// <summary>
        /// Stores the device settings profile to the permanent storage medium and closes the database.
        /// </summary>
        Task DisposeAsync();

        /// <summary>
        /// Gets the active user id
        /// </summary>
        Guid ActiveUserId { get; }

        /// <summary>
        /// Gets or sets a value indicating whether profiles are filtered by the active user
        /// </summary>
        /// <value><c>true</c> if profiles are filtered by the active user; otherwise, <c>false</c>.</value>
        bool FilterByActiveUser { get; set; }

        /// <summary>
        /// Sets the active user.
        /// </summary>
        /// <param name="id">Profile id</param>
        Task<P> SetActiveUserAsync<P>(Guid id, IProfileSerializer<P> serializer)
            where P : BaseProfile, new();

        /// <summary>
        /// Synchronous read of the global settings profile, alongside the awaitable variant below.
        /// </summary>
        G GetGlobalSettings();
        Task<G> GetGlobalSettingsAsync();
        Task<G> SaveGlobalSettingsAsync(G settings);

        /// <summary>
        /// ChangeUserSettings reads through this getter and treats a null result as no user
        /// settings yet.
        /// </summary>
        U GetUserSettingsSync();
        Task<U> GetUserSettingsAsync();
        Task<U> SaveUserSettingsAsync(U settings);

        /// <summary>
        /// Loads the profile with the given serializer, for profile types that cannot be read by
        /// plain JSON conversion.
        /// </summary>
        Task<P> SelectProfileByIdAsync<P>(Guid id, IProfileSerializer<P> serializer)
            where P : BaseProfile, new();

        P SelectedProfile <P>()
            where P : BaseProfile, new();

        /// <summary>
        /// Gets all profiles of the specified profile type.
        /// It's important for the serializers to load all nested serializers here.
        /// </summary>
        /// <param name="serializer">Serializer for the profile type</param>
        Task<List<P>> GetAllAsync<P>(IProfileSerializer<P> serializer) where P : BaseProfile, new();

        /// <summary>
        /// Gets the specified profile using its id.
        /// Since this is not using a serializer, profile types must be JsonConvert.DeserializeObject() compatible
        /// </summary>
        /// <param name="id">Profile id</param>
        Task<P> GetProfileByIdAsync<P>(Guid id) where P : BaseProfile, new();

        /// <summary>
        /// Gets the specified profile using its id.
        /// </summary>
        /// <param name="id">Profile id</param>
        Task<P> GetProfileByIdAsync<P>(Guid id, IProfileSerializer<P> serializer) where P : BaseProfile, new();

        /// <summary>
        /// Saves the profile
        /// </summary>
        /// <param name="item">Profile</param>
        Task<P> SaveProfileAsync<P>(P item) where P: BaseProfile, new();

        /// <summary>
        /// Use this overload for profile types that need a serializer, and pair it with the
        /// serializer used to read them back.
        /// </summary>
        Task<P> SaveProfileAsync<P>(P item, IProfileSerializer<P> serializer) where P : BaseProfile, new();

        /// <summary>
        /// The bool result reports the outcome instead of returning the profile.
        /// </summary>
        Task<bool> DeleteProfileAsync(Guid id);

        /// <summary>
        /// Touches only the Hidden flag of the profile with this id.
        /// </summary>
        Task<bool> UpdateProfileVisiblity(Guid id, bool hidden);

        /// <summary>
        /// Downloads all profiles of a particular type from a database.
        /// </summary>
        Task<IEnumerable<P>> DownloadCloudProfiles<P>(IClient client, IProfileSerializer<P> serializer, string filter = null) where P : BaseProfile, new();

        /// <summary>
        /// Imports the JSON profiles file to profile store, overwriting values with the same profile keys.
        /// </summary>
        /// <typeparam name="P">The 1st type parameter.</typeparam>
        /// <param name="filePath">File path.</param>
        /// <param name="serializer"></param>
        /// <param name="readOnly"></param>
        Task<IEnumerable<P>> ImportJsonProfilesToStore<P>(string filePath, IProfileSerializer<P> serializer, bool readOnly = false) where P : BaseProfile, new();

        /// <summary>
        /// Converts a series of profile JSON objects to internal profile objects and stores them in the local store.
        /// </summary>
        /// <param name="externalProfilesJson">External profiles json.</param>
        /// <typeparam name="P">The profile type parameter.</typeparam>
        Task<IEnumerable<P>> AddJsonProfilesToStore<P>(string externalProfilesJson, IProfileSerializer<P> serializer, bool readOnly = false) where P : BaseProfile, new();

    }
}
