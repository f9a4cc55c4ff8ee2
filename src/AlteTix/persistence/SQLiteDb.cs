/*
 * Registered with the Xamarin.Forms DependencyService, it opens a new async SQLite connection to
 * AlteTix.db3 in the per-user local application data folder, creating that folder if it is
 * missing.
 */
using System;
using System.IO;
using SQLite;
using Xamarin.Forms;

[assembly: Dependency(typeof(AlteTix.persistence.SQLiteDb))]

namespace AlteTix.persistence
{
    public class SQLiteDb : ISQLiteDb
    {
        public SQLiteAsyncConnection GetConnection()
        {
            var folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            var path = Path.Combine(folder, "AlteTix.db3");
            return new SQLiteAsyncConnection(path);
        }
    }
}
