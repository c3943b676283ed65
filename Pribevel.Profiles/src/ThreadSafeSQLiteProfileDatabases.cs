/*
 * Keeps one shared database wrapper per file path, compared case-insensitively, so every manager
 * on that path shares one queue.
 */
using System;
using System.Collections.Concurrent;

namespace Pribevel.Profiles
{
    class ThreadSafeSQLiteProfileDatabases
    {
        private static readonly ConcurrentDictionary<string, ThreadSafeSQLiteProfileDatabase> databases = 
            new ConcurrentDictionary<string, ThreadSafeSQLiteProfileDatabase>(
                StringComparer.OrdinalIgnoreCase);

        internal static void UnregisterSQLiteProfileDatabase(ThreadSafeSQLiteProfileDatabase db)
        {
            databases.TryRemove(db.DatabasePath, out var removed);
        }

        internal static ThreadSafeSQLiteProfileDatabase GetSQLiteProfileDatabase(string dbPath)
        {
            // Under a race on a new path, GetOrAdd may run the factory twice, but it stores and
            // returns one instance.
            return databases.GetOrAdd(
                dbPath,
                newPath => new ThreadSafeSQLiteProfileDatabase(dbPath));
        }
    }
}
