/*
 * Holds the database settings, the single lazily opened SQLite connection that every nested
 * repository shares, and the lock object they take around their calls.
 */
using System;
using System.IO;

using SQLite;

namespace RenteRo
{
    public partial class DATABASE
    {
        #region SETTINGS

        /// <summary>
        /// Opens the file read-write, creates it if it is missing, and uses a shared cache.
        /// </summary>
        const SQLite.SQLiteOpenFlags Flags =
        SQLite.SQLiteOpenFlags.ReadWrite |
        SQLite.SQLiteOpenFlags.Create |
        SQLite.SQLiteOpenFlags.SharedCache;

        private static string Path
        {
            get { return System.IO.Path.Combine(DEVICE.AppFolderPath.FullName, "lf.db"); }
        }

        #endregion

        #region CONNECTION

        static object locker = new object();
        /// <summary>
        /// The connection is opened at the first access of Value and is reused from then on.
        /// DateTime values are stored as ticks.
        /// </summary>
        static readonly Lazy<SQLiteAsyncConnection> lazyInitializerAsync = new Lazy<SQLiteAsyncConnection>(() =>
        {
            return new SQLiteAsyncConnection(Path, RenteRo.DATABASE.Flags, storeDateTimeAsTicks: true);
        });

        public DATABASE() { }

        #endregion
    }
}
