/*
 * Opens the SQLite file for reading and writing, creating it if absent, and creates each stored
 * row type's missing table, returning the connection that repositories share.
 */
using System.Threading.Tasks;
using ArcGIS.Samples.Storage.Models;
using SQLite;

/// <summary>
/// Opens the program's SQLite file and creates every table it lacks.
/// </summary>
public static class Database
{
    public static async Task<SQLiteAsyncConnection> OpenAsync(string path)
    {
        var db = new SQLiteAsyncConnection(path, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create);
        // Tables that already exist are kept, with any new columns added.
        await db.CreateTablesAsync(CreateFlags.None, typeof(UserTable), typeof(EventTable), typeof(TrackTable),
            typeof(PointTable), typeof(PlacemarkTable), typeof(ObjectTable), typeof(ClipTable), typeof(ClipEntityTable),
            typeof(CirclingAroundTable), typeof(PtpTable), typeof(TrackFollowingTable));
        return db;
    }
}
