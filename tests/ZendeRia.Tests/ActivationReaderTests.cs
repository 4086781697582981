/*
 * Tests ActivationReader.Read by building the licence database by hand in the temp
 * application-data folder. Each test starts and ends with no database file. WriteDb creates both
 * tables, adds one ACINF row and, when asked, one RONE row for the same path. The tests cover
 * three cases: no file gives the default state, non-activating rows give zeros, and a negative day
 * count on either table reads as expired.
 */
using Microsoft.Data.Sqlite;
using ZendeRia.Core;

namespace ZendeRia.Tests;

/// <summary>
/// Reads clidcro.db from the temp application-data folder that TestEnvironment sets. No record
/// written here reads as an active, unexpired licence.
/// </summary>
public class ActivationReaderTests : IDisposable
{
    private const string ProjectId = "P-100";
    /// <summary>
    /// The same path the reader uses once TestEnvironment has pointed XDG_CONFIG_HOME at its temp
    /// folder.
    /// </summary>
    private static readonly string DbPath =
        Path.Combine(TestEnvironment.ConfigHome, "Zentemex", "ONE", "clidcro.db");

    public ActivationReaderTests() => DeleteDb();

    public void Dispose() => DeleteDb();

    private static void DeleteDb()
    {
        // Drops pooled SQLite connections first, so that no open handle keeps the file in use
        // while it is deleted.
        SqliteConnection.ClearAllPools();
        if (File.Exists(DbPath)) File.Delete(DbPath);
    }

    private static void WriteDb(int ast, int nod, string path, string? roneVld = null, int roneNod = 0)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(DbPath)!);
        // With pooling off, disposing the connection really closes the file, so DeleteDb can
        // remove it afterwards.
        using var conn = new SqliteConnection($"Data Source={DbPath};Pooling=False");
        conn.Open();
        using var cmd = conn.CreateCommand();
        cmd.CommandText =
            "CREATE TABLE ACINF (PROJECTID TEXT, AST INTEGER, NOD INTEGER, PATH TEXT);" +
            "CREATE TABLE RONE (PATH TEXT, VLD TEXT, NOD INTEGER);" +
            "INSERT INTO ACINF VALUES (@project, @ast, @nod, @path);";
        cmd.Parameters.AddWithValue("@project", ProjectId);
        cmd.Parameters.AddWithValue("@ast", ast);
        cmd.Parameters.AddWithValue("@nod", nod);
        cmd.Parameters.AddWithValue("@path", path);
        cmd.ExecuteNonQuery();
        // RONE is always created but stays empty without roneVld, so only the ACINF row can decide
        // the result.
        if (roneVld is null) return;
        using var rone = conn.CreateCommand();
        rone.CommandText = "INSERT INTO RONE VALUES (@path, @vld, @nod);";
        rone.Parameters.AddWithValue("@path", path);
        rone.Parameters.AddWithValue("@vld", roneVld);
        rone.Parameters.AddWithValue("@nod", roneNod);
        rone.ExecuteNonQuery();
    }

    [Fact]
    public void Without_a_database_the_product_is_not_activated()
    {
        // A missing file must give the default state and not throw.
        Assert.Equal(default, ActivationReader.Read(ProjectId));
    }

    [Fact]
    public void Records_that_do_not_activate_read_as_not_activated()
    {
        // AST 0 and a RONE VLD of "0" must not count as activated, even with 30 days stored, and
        // DaysRemaining then stays 0.
        WriteDb(ast: 0, nod: 30, path: @"C:\Program Files\Zentemex", roneVld: "0", roneNod: 30);

        var state = ActivationReader.Read(ProjectId);

        Assert.False(state.IsActivated);
        Assert.False(state.IsExpired);
        Assert.Equal(0, state.DaysRemaining);
    }

    [Fact]
    public void A_record_with_days_below_zero_reads_as_expired_on_both_tables()
    {
        WriteDb(ast: 1, nod: -3, path: "p");
        var acinf = ActivationReader.Read(ProjectId);
        Assert.True(acinf.IsExpired);
        Assert.Equal(-3, acinf.DaysRemaining);

        // The file is recreated so that the second half tests RONE alone: ACINF holds 0/0 and the
        // -5 can come only from RONE.
        DeleteDb();
        WriteDb(ast: 0, nod: 0, path: "p", roneVld: "1", roneNod: -5);
        var rone = ActivationReader.Read(ProjectId);
        Assert.True(rone.IsExpired);
        Assert.Equal(-5, rone.DaysRemaining);
    }
}
