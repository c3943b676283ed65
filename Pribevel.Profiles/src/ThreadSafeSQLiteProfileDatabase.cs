using Pribevel.Telemetry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using System.Threading;


namespace Pribevel.Profiles
{
    class ThreadSafeSQLiteProfileDatabase
    {
        SQLiteProfileDatabase _db;
        private readonly ActionBlock<Action> _worker;
        public string DatabasePath { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Pribevel.Profiles.ThreadSafeSQLiteProfileDatabase"/> class.
        /// </summary>
        /// <param name="dbPath">Database path.</param>
        public ThreadSafeSQLiteProfileDatabase(string dbPath)
        {
            this.DatabasePath = dbPath;
            _db = new SQLiteProfileDatabase(dbPath);
            _worker = new ActionBlock<Action>(action =>
            {
                action();
            });
        }

        /// <summary>
        /// Thread-safely enqueues the access functions for this database at a later time. The database instance
        /// passed into the functions is specific to the database instance, and should not be used outside of the function.
        /// 
        /// Safety with multiple databases in the program is guaranteed by the underlying database class.
        /// </summary>
        /// <returns>The enqueue.</returns>
        /// <param name="func">Func.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public Task<T> Enqueue<T>(Func<SQLiteProfileDatabase, Task<T>> func)
        {
            var tcs = new TaskCompletionSource<T>();

            _worker.Post(() =>
            {
                try
                {
                    var task = func(_db);
                    tcs.SetResult(task.GetAwaiter().GetResult());
                }
                catch (Exception exc)
                {
                    TelemetryLogger.Instance?.LogException(exc, new Dictionary<string, string> { { "path", _db.DatabasePath } });
                    tcs.SetException(exc);
                }
            });
            return tcs.Task;
        }



        internal void Dispose()
        {
            if (_db == null) return;
            _db.Dispose();
            _db = null;

            // Remove this instance from the cached instances
            ThreadSafeSQLiteProfileDatabases.UnregisterSQLiteProfileDatabase(this);
        }
    }
}
