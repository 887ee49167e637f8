namespace GardaBex.Persistence;

/// <summary>
/// Microsoft.Data.Sqlite.Core ships no bundle, so the SQLitePCL provider is set here once, before
/// the first connection: SQLite3Provider_sqlite3 loads the system library "sqlite3" (Mono's
/// dllmap resolves it to libsqlite3.so.0 on Linux, x86 and Arm alike).
/// </summary>
internal static class SqliteProviderInit
{
    static SqliteProviderInit() => SQLitePCL.raw.SetProvider(new SQLitePCL.SQLite3Provider_sqlite3());

    /// <summary>Runs the static constructor above; later calls do nothing.</summary>
    public static void Ensure()
    {
    }
}
