using SQLite;

namespace Nortetec.Interfaces
{
    /// <summary>
    /// Opens separate SQLite connections for general data, charging stations and the station search index.
    /// </summary>
    public interface ISQLite
    {
        SQLiteConnection GetConnection();

        SQLiteConnection GetChargingStationConnection();

        SQLiteConnection GetSearchDBConnection();
    }
}
