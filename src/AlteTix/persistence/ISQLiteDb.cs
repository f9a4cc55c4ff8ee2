/*
 * Contract for obtaining an asynchronous connection to the app's local SQLite database.
 */
using SQLite;

namespace AlteTix.persistence
{
    public interface ISQLiteDb
    {
        SQLiteAsyncConnection GetConnection();
    }
}
