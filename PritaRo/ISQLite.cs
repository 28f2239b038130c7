using SQLite;

namespace PritaRo
{
    public interface ISQLite
    {
        /// <summary>
        /// Returns a sqlite-net connection; where the database file lives is up to the
        /// implementation.
        /// </summary>
        SQLiteConnection GetConnection();
    }
}
