/*
 * Gives generic SQLite access to one table per entity type, and queue-style and store-style bases
 * are built on top of it. Each operation opens a new SQLiteConnection to DatabasePath inside a
 * lock held by the instance, runs one delegate and then disposes the connection. So calls on one
 * instance run one at a time, and no connection stays open between calls. Reads use a read-only
 * shared-cache connection, and writes use a default writable one. The table for T has to exist
 * before any query, so subclasses call InitialiseSqlSchema first.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velnelor.Desktop.Data.SQLite
{
    public abstract class SqlLiteBase<T> where T : new()
    {
        protected readonly string DatabasePath;
        /// <summary>
        /// The lock belongs to each instance, so two instances over the same file are not
        /// serialized against each other.
        /// </summary>
        private readonly object _lock = new();

        protected SqlLiteBase(string databasePath)
        {
            DatabasePath = databasePath;
        }

        protected void InitialiseSqlSchema()
        {
            ActionRunWithinWritableConnection(db => db.CreateTable<T>());
        }

        protected void ExecuteNonQuery(string command)
        {
            ActionRunWithinWritableConnection(db => db.CreateCommand(command).ExecuteNonQuery());
        }

        protected void DeleteAll()
        {
            ActionRunWithinWritableConnection(db => db.DeleteAll<T>());
        }

        protected void Insert(T metadata)
        {
            ActionRunWithinWritableConnection(db => db.Insert(metadata));
        }

        protected TU ExecuteScalar<TU>(string command)
        {
            return RunWithinReadOnlyConnection(db => db.CreateCommand(command).ExecuteScalar<TU>());
        }

        /// <summary>
        /// Predicates are plain delegates, not expressions, so this overload and the other
        /// predicate overloads read every row of the table and filter them in memory.
        /// SingleOrDefault throws when more than one row matches.
        /// </summary>
        protected T SingleOrDefault(Func<T, bool> predicate)
        {
            return RunWithinReadOnlyConnection(db => db.Table<T>().SingleOrDefault(predicate));
        }

        protected IEnumerable<T> All()
        {
            // ToList loads the rows into a list before the connection is disposed. A lazy sequence
            // returned past that point would be enumerated against a closed connection.
            return RunWithinReadOnlyConnection(db => db.Table<T>().ToList());
        }

        protected IEnumerable<T> Where(Func<T, bool> predicate)
        {
            return RunWithinReadOnlyConnection(db => db.Table<T>().Where(predicate).ToList());
        }

        protected T FirstOrDefault()
        {
            return RunWithinReadOnlyConnection(db => db.Table<T>().FirstOrDefault());
        }

        protected T FirstOrDefault(Func<T, bool> predicate)
        {
            return RunWithinReadOnlyConnection(db => db.Table<T>().FirstOrDefault(predicate));
        }

        protected bool Any(Func<T, bool> predicate)
        {
            return RunWithinReadOnlyConnection(db => db.Table<T>().Any(predicate));
        }

        protected bool Any()
        {
            return RunWithinReadOnlyConnection(db => db.Table<T>().Any());
        }

        protected void Delete(Func<T, bool> predicate)
        {
            ActionRunWithinWritableConnection(db =>
            {
                foreach (var data in db.Table<T>().Where(predicate))
                {
                    db.Delete(data);
                }
            });
        }

        /// <summary>
        /// Lets a subclass delete rows from another table in the same database file. Rows are
        /// matched in memory and each one is deleted through the same connection.
        /// </summary>
        protected void Delete<TU>(Func<TU, bool> predicate) where TU : new()
        {
            ActionRunWithinWritableConnection(db =>
            {
                foreach (var data in db.Table<TU>().Where(predicate))
                {
                    db.Delete(data);
                }
            });
        }

        /// <summary>
        /// Deletes the row of T whose primary key equals key.
        /// </summary>
        protected void DeleteByKey(object key)
        {
            ActionRunWithinWritableConnection(db => db.Delete<T>(key));
        }

        protected TU RunWithinReadOnlyConnection<TU>(Func<SQLiteConnection, TU> action)
        {
            lock (_lock)
            {
                using var db = new SQLiteConnection(DatabasePath, SQLiteOpenFlags.ReadOnly | SQLiteOpenFlags.SharedCache, false);
                return action.Invoke(db);
            }
        }

        protected void ActionRunWithinWritableConnection(Action<SQLiteConnection> action)
        {
            lock (_lock)
            {
                using var db = new SQLiteConnection(DatabasePath, false);
                action.Invoke(db);
            }
        }

        protected void Update(T metadata)
        {
            ActionRunWithinWritableConnection(db => db.Update(metadata));
        }
    }

    public abstract class SqlLiteQueueBase<T> : SqlLiteBase<T> where T : new()
    {
        protected SqlLiteQueueBase(string databasePath) : base(databasePath)
        {
        }

        public T Dequeue()
        {
            // The read and the delete share one connection under one lock, so concurrent callers
            // on this instance do not dequeue the same item.
            T foundItem = default;
            ActionRunWithinWritableConnection(db =>
            {
                foundItem = db.Table<T>().FirstOrDefault();
                if (foundItem != null)
                {
                    db.Delete(foundItem);
                }
            });

            // Returns default(T), which is null for a reference type, when the table is empty.
            return foundItem;
        }

        public void Clear()
        {
            DeleteAll();
        }

        /// <summary>
        /// The existence check and the insert run in one locked connection, so two callers on this
        /// instance cannot both insert the same item.
        /// </summary>
        protected void InsertIfNotExists(Func<T, bool> existsCondition, T itemToQueue)
        {
            ActionRunWithinWritableConnection(db =>
                {
                    if (!db.Table<T>().Any(existsCondition))
                    {
                        db.Insert(itemToQueue);
                    }
                }
            );
        }

        /// <summary>
        /// Count takes a Func, so the Predicate is passed as its Invoke method. All rows are loaded
        /// and counted in memory.
        /// </summary>
        protected int Count(Predicate<T> predicateToCountFor)
        {
            return RunWithinReadOnlyConnection(db => db.Table<T>().Count(predicateToCountFor.Invoke));
        }
    }

    public abstract class SqlLiteStoreBase<T> : SqlLiteBase<T> where T : new()
    {
        protected SqlLiteStoreBase(string databasePath) : base(databasePath)
        {
        }

        protected IEnumerable<TU> Select<TU>(Func<T, TU> func)
        {
            return RunWithinReadOnlyConnection(db => db.Table<T>().Select(func).ToList());
        }
    }
}
