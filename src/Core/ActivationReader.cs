/*
 * Looks up whether a project is activated by querying a local SQLite database opened read-only,
 * turning a missing file, a missing row or any error into a default, non-activated state. Read
 * opens one connection and first asks ReadAcinf for the project's row. An activated row is
 * returned directly; otherwise the path that row carried is passed to ReadRone for a second lookup
 * on the same connection. Both lookups build the same ActivationState record, where a negative day
 * count marks expiry.
 */
using System;
using System.IO;
using System.Text;
using Microsoft.Data.Sqlite;

namespace ZendeRia.Core
{
    /// <summary>Reads license/activation state from clidcro.db (read-only).</summary>
    public static class ActivationReader
    {
        /// <summary>
        /// Resolved once from the current user's roaming application-data folder; Read checks that
        /// the file exists before opening it, so a missing file is logged rather than thrown.
        /// </summary>
        private static readonly string DbPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "Zentemex", "ONE", "clidcro.db");

        /// <summary>
        /// Returns activation state for the given project ID.
        /// Returns DaysRemaining=0 if not activated.
        /// Never throws — returns safe defaults on any DB access failure.
        /// </summary>
        public static ActivationState Read(string? projectId)
        {
            // Blank or null IDs skip the database entirely; default yields IsActivated=false,
            // IsExpired=false, DaysRemaining=0.
            if (string.IsNullOrWhiteSpace(projectId))
                return default;

            try
            {
                if (!File.Exists(DbPath))
                {
                    CrashLogger.Log($"[ActivationReader] clidcro.db not found");
                    return default;
                }

                // Open read-only.
                var connStr = new SqliteConnectionStringBuilder
                {
                    DataSource = DbPath,
                    Mode       = SqliteOpenMode.ReadOnly,
                }.ToString();

                using var conn = new SqliteConnection(connStr);
                // ReadOnly mode fails instead of creating a new file, and the using declaration
                // disposes the connection on every return path out of the try block.
                conn.Open();

                // Primary path: ACINF record for the project (also yields its file path)
                var (acinfResult, path) = ReadAcinf(conn, projectId);
                if (acinfResult is { } state)
                {
                    CrashLogger.Log($"[ActivationReader] ACINF hit: activated={state.IsActivated} expired={state.IsExpired}");
                    return state;
                }

                // Secondary path: RONE record for the file path from ACINF
                if (!string.IsNullOrEmpty(path))
                {
                    var roneResult = ReadRone(conn, path);
                    if (roneResult is { } r2)
                    {
                        CrashLogger.Log($"[ActivationReader] RONE hit path='{path}': activated={r2.IsActivated} expired={r2.IsExpired}");
                        return r2;
                    }
                }

                CrashLogger.Log($"[ActivationReader] No active license found for project '{projectId}'");
                return default;
            }
            catch (Exception ex)
            {
                CrashLogger.Log(ex, "[ActivationReader] DB read failed — assuming not activated");
                return default;
            }
        }

        // ── ACINF path ────────────────────────────────────────────────────────

        private static (ActivationState? State, string Path) ReadAcinf(
            SqliteConnection conn, string projectId)
        {
            // AST=1 activated
            using var cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT AST, NOD, PATH FROM ACINF WHERE PROJECTID = @id LIMIT 1";
            cmd.Parameters.AddWithValue("@id", projectId);

            // The reader is disposed when this method returns, which frees the connection for the
            // RONE command that Read may issue next.
            using var reader = cmd.ExecuteReader();
            if (!reader.Read())
                return (null, "");

            int  ast  = reader.IsDBNull(0) ? 0 : reader.GetInt32(0);
            int  nod  = reader.IsDBNull(1) ? 0 : reader.GetInt32(1);
            string path = reader.IsDBNull(2) ? "" : reader.GetString(2);

            // Any AST other than 1, including NULL read as 0, counts as not activated, but the
            // path is still returned so Read can try RONE.
            if (ast != 1)
                return (null, path);

            // Example: NOD=-3 gives IsExpired=true and DaysRemaining=-3; NOD=0 is not expired.
            return (new ActivationState(
                IsActivated:   true,
                IsExpired:     nod < 0,
                DaysRemaining: nod), path);
        }

        // ── RONE path ─────────────────────────────────────────────────────────

        private static ActivationState? ReadRone(SqliteConnection conn, string path)
        {
            using var cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT VLD, NOD FROM RONE WHERE PATH = @path LIMIT 1";
            cmd.Parameters.AddWithValue("@path", path);

            using var reader = cmd.ExecuteReader();
            if (!reader.Read())
                return null;

            // VLD is read as text and only the exact string "1" counts, so NULL, mapped to "0", is
            // treated as not activated.
            string vld = reader.IsDBNull(0) ? "0" : reader.GetString(0);
            int    nod = reader.IsDBNull(1) ? 0   : reader.GetInt32(1);

            bool isActivated = vld == "1";
            if (!isActivated)
                return null;

            return new ActivationState(
                IsActivated:   true,
                IsExpired:     nod < 0,
                DaysRemaining: nod);
        }

        // ── Result type ───────────────────────────────────────────────────────

        public readonly record struct ActivationState(
            bool IsActivated,
            bool IsExpired,
            int  DaysRemaining = 0);
    }
}
