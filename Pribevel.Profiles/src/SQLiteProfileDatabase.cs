/*
 * Wraps one sqlite-net async connection holding a single table of SerializedProfile rows. It
 * offers lookup by key or name, listing by type, update-or-insert saves, deletes and visibility
 * updates. Each query can be narrowed to rows owned by one user with the filterByActiveUser flag.
 * ProfileManager reaches it through ThreadSafeSQLiteProfileDatabase.Enqueue, which runs these
 * calls one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Pribevel.Utils;
using System.IO;
using SQLite;
using Pribevel.Profiles.Models;

namespace Pribevel.Profiles
{
    class SQLiteProfileDatabase
    {
        SQLiteAsyncConnection database;

        private readonly string databasePath;
        public string DatabasePath => databasePath;

        public SQLiteProfileDatabase(string dbPath)
        {
            var info = new FileInfo(dbPath);
            // Creates the containing folder first, because SQLite cannot create a file in a
            // missing directory.
            if (!info.Directory.Exists)
            {
                info.Directory.Create();
            }

            databasePath = dbPath;

            database = new SQLiteAsyncConnection(dbPath, storeDateTimeAsTicks: true);

            // Blocks until the table exists, so the first query never runs against a missing
            // table.
            database.CreateTableAsync<SerializedProfile>().Wait();
        }

        internal Task<SerializedProfile> GetSerializedProfileByIdAsync(Guid userId, bool filterByActiveUser, Guid id)
        {
            var userIdAsString = userId.ToKey();
            var idAsString = id.ToKey();
            // Id is the primary key, so at most one row matches; with filtering on, a row owned by
            // another user gives null.
            return database.Table<SerializedProfile>()
                .Where(i => i.Id == idAsString && (!filterByActiveUser || i.UserId == userIdAsString))
                .FirstOrDefaultAsync();
        }

        internal Task<SerializedProfile> GetSerializedProfileByNameAsync(Guid userId, bool filterByActiveUser, string name)
        {
            var userIdAsString = userId.ToKey();
            // Names are not unique, so the first matching row the query returns wins.
            return database.Table<SerializedProfile>()
                .Where(i => i.Name == name && (!filterByActiveUser || i.UserId == userIdAsString))
                .FirstOrDefaultAsync();
        }

        internal async Task<int> SaveSerializedProfileAsync(Guid userId, string profileType, SerializedProfile item)
        {
            // Every save restamps the owner with the given user, so saving another user's profile
            // moves it to that user.
            item.ProfileType = profileType;
            item.UserId = userId.ToKey();
            // A blank key gets a new generated key and the row is inserted. Otherwise UpdateAsync
            // replaces every column of the row with that key, and when none exists the row is
            // inserted; the count of rows written is returned.
            if (String.IsNullOrWhiteSpace(item.Id))
            {
                item.Id = Guid.NewGuid().ToKey();
                return await database.InsertAsync(item);
            }
            else
            {
                var rowsAffected = await database.UpdateAsync(item);
                if (rowsAffected == 0)
                {
                    rowsAffected = await database.InsertAsync(item);
                }

                return rowsAffected;
            }
        }

        internal async Task<bool> DeleteSerializedProfileAsync(Guid userId, bool filterByActiveUser, Guid id)
        {
            var item = await GetSerializedProfileByIdAsync(userId, filterByActiveUser, id);
            // For a missing row, item?.ReadOnly is null and ?? turns it into true, so both missing
            // and read-only rows return false without deleting anything.
            if (!(item?.ReadOnly ?? true))
            {
                return await database.DeleteAsync(item) > 0;
            }
            else
            {
                return false;
            }
        }

        internal async Task<bool> UpdateSerializedProfileVisibilityAsync(Guid userId, bool filterByActiveUser, Guid id, bool hidden)
        {
            var item = await GetSerializedProfileByIdAsync(userId, filterByActiveUser, id);
            if(item != null)
            {
                item.Hidden = hidden;
                return await database.UpdateAsync(item) > 0;
            }
            else
            {
                return false;
            }
        }

        internal async Task<List<SerializedProfile>> GetSerializedProfilesAsync(Guid userId, bool filterByActiveUser, string profileType)
        {
            var userIdAsString = userId.ToKey();
            // The type key must match exactly; the owner check applies only when filtering is on.
            return await database.Table<SerializedProfile>()
                .Where(i => (!filterByActiveUser || i.UserId == userIdAsString) && i.ProfileType == profileType)
                .ToListAsync();
        }

        internal void Dispose()
        {
            // The field is cleared before closing, so a second call finds null and does nothing.
            // The close blocks until it finishes.
            var db = this.database;
            this.database = null;
            if(db != null)
            {
                db.CloseAsync().Wait();
            }
        }


    }
}
