/*
 * Contract that supplies a SQLiteConnection from the SQLite library for database access.
 */
using SQLite;

using Xamarin.Forms;

namespace ZalnoTec
{
    public interface ISQLite
    {
        SQLiteConnection GetConnection();
    }
}
