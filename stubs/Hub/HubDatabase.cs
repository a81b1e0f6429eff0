// Stands in for the hub server's database: a SQLite file built from seed.sql at start, with the
// app's data tables in a second file attached as schema "app".
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Sqlite;

namespace ZalnoTec.Hub
{
    public class HubDatabase
    {
        /// <summary>The hub's own tables.</summary>
        public string HubFile { get; }

        /// <summary>The app's data tables (schema "app" on connections from Open).</summary>
        public string AppFile { get; }

        public HubDatabase(string hubFile, string seedPath)
        {
            HubFile = Path.GetFullPath(hubFile);
            AppFile = Path.ChangeExtension(HubFile, null) + ".app" + Path.GetExtension(HubFile);
            Directory.CreateDirectory(Path.GetDirectoryName(HubFile));
            foreach (var f in new[] { HubFile, AppFile, HubFile + "-journal", AppFile + "-journal" })
                File.Delete(f);

            using var c = Open();
            using var tx = c.BeginTransaction();
            Execute(c, File.ReadAllText(seedPath));
            tx.Commit();
        }

        /// <summary>A new connection to the hub database with the app tables attached as "app".</summary>
        public SqliteConnection Open()
        {
            var c = Connect(HubFile);
            Execute(c, "ATTACH DATABASE $f AS app", ("$f", AppFile));
            return c;
        }

        static SqliteConnection Connect(string file)
        {
            var c = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file, Pooling = false }.ToString());
            c.Open();
            return c;
        }

        public static int Execute(SqliteConnection c, string sql, params (string, object)[] args)
        {
            using var cmd = Command(c, sql, args);
            return cmd.ExecuteNonQuery();
        }

        public static object Scalar(SqliteConnection c, string sql, params (string, object)[] args)
        {
            using var cmd = Command(c, sql, args);
            var v = cmd.ExecuteScalar();
            return v is DBNull ? null : v;
        }

        /// <summary>Rows as column-name → value maps (DBNull as null).</summary>
        public static List<Dictionary<string, object>> Query(SqliteConnection c, string sql, params (string, object)[] args)
        {
            using var cmd = Command(c, sql, args);
            using var r = cmd.ExecuteReader();
            var rows = new List<Dictionary<string, object>>();
            while (r.Read())
            {
                var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                for (int i = 0; i < r.FieldCount; i++)
                    row[r.GetName(i)] = r.IsDBNull(i) ? null : r.GetValue(i);
                rows.Add(row);
            }
            return rows;
        }

        static SqliteCommand Command(SqliteConnection c, string sql, (string, object)[] args)
        {
            var cmd = c.CreateCommand();
            cmd.CommandText = sql;
            foreach (var (name, value) in args)
                cmd.Parameters.AddWithValue(name, value ?? DBNull.Value);
            return cmd;
        }

        // How each app table is tied to the kept service orders (temp.KEEP); run in this order.
        static readonly string[] KeepOnlyOrders =
        {
            "DELETE FROM SPP_MEDICOES WHERE CD_ORDEM_SERVICO NOT IN (SELECT CD FROM temp.KEEP)",
            "DELETE FROM SPP_MEDICOES_PARCELAS WHERE CD_MEDICAO NOT IN (SELECT CD_MEDICAO FROM SPP_MEDICOES)",
            "DELETE FROM SPP_PLANTIOS WHERE CD_PLANTIO NOT IN (SELECT CD_PLANTIO FROM SPP_MEDICOES) AND CD_USO_SOLO NOT IN " +
                "(SELECT CD_USO_SOLO FROM PLA_OPERACAO_PROGRAMADA WHERE CD_ORDEM_SERVICO IN (SELECT CD FROM temp.KEEP))",
            "DELETE FROM SPP_OBJETIVOS_MEDICAO WHERE CD_OBJETIVO_MEDICAO NOT IN (SELECT CD_OBJETIVO_MEDICAO FROM SPP_MEDICOES)",
            "DELETE FROM SPP_OPERACOES WHERE CD_OBJETIVO_MEDICAO NOT IN (SELECT CD_OBJETIVO_MEDICAO FROM SPP_MEDICOES)",
            "DELETE FROM SPP_DOMINANTES_AUDITORIA WHERE CD_MEDICAO_PARCELA NOT IN (SELECT CD_MEDICAO_PARCELA FROM SPP_MEDICOES_PARCELAS)",
            "DELETE FROM SPP_RESULTADO_ANTERIOR_VAR WHERE CD_MEDICAO NOT IN (SELECT CD_MEDICAO FROM SPP_MEDICOES)",
            "DELETE FROM SPP_RESULTADO_ANTERIOR_GC WHERE CD_MEDICAO NOT IN (SELECT CD_MEDICAO FROM SPP_MEDICOES)",
            "DELETE FROM SPP_ITENS_MED_TOTALIZADOR WHERE CD_ITENS_MEDICAO NOT IN (SELECT CD_ITENS_MEDICAO FROM SPP_OBJETIVOS_MEDICAO)",
            "DELETE FROM SPP_CONFIG_SISTEMA WHERE CD_ORDEM_SERVICO NOT IN (SELECT CD FROM temp.KEEP)",
            "DELETE FROM SPP_EXPERIMENTO_PARCELA WHERE CD_MEDICAO NOT IN (SELECT CD_MEDICAO FROM SPP_MEDICOES)",
            "DELETE FROM SPP_EXP_TRATAMENTO_DADOS WHERE CD_EXP_TRATAMENTO NOT IN (SELECT CD_EXP_TRATAMENTO FROM SPP_EXPERIMENTO_PARCELA)",
            "DELETE FROM SPP_ITENS_MED_INTENSIDADE WHERE CD_ITENS_MEDICAO NOT IN (SELECT CD_ITENS_MEDICAO FROM SPP_OBJETIVOS_MEDICAO)",
            "DELETE FROM SPP_LIMITES_VALIDACOES WHERE CD_ITENS_MEDICAO NOT IN (SELECT CD_ITENS_MEDICAO FROM SPP_OBJETIVOS_MEDICAO)",
            "DELETE FROM SPP_CLASSIFICACOES WHERE CD_ITENS_MEDICAO NOT IN (SELECT CD_ITENS_MEDICAO FROM SPP_OBJETIVOS_MEDICAO)",
            "DELETE FROM SPP_CONFIG_SECOES WHERE CD_OBJETIVO_MEDICAO NOT IN (SELECT CD_OBJETIVO_MEDICAO FROM SPP_MEDICOES)",
            "DELETE FROM SPP_ORDEM_SERVICO_QUALI WHERE CD_ORDEM_SERVICO NOT IN (SELECT CD FROM temp.KEEP)",
            "DELETE FROM PLA_OPERACAO_PROGRAMADA WHERE CD_ORDEM_SERVICO NOT IN (SELECT CD FROM temp.KEEP)",
            "DELETE FROM SEG_USUARIO",
            "DELETE FROM Config",
            "DELETE FROM CFG_EMAIL_LOG",
        };

        static long changeCounter = DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond;

        /// <summary>
        /// A fresh SQLite file (rollback journal) holding the app tables with only the given
        /// orders' rows, and SEG_USUARIO with the company's users.
        /// </summary>
        public byte[] BuildOrdersDatabase(int cdEmpresa, IEnumerable<int> orders)
        {
            string file = Path.Combine(Path.GetDirectoryName(HubFile), "download-" + Guid.NewGuid().ToString("N") + ".sqlite");
            try
            {
                using (var hub = Open())
                    Execute(hub, "VACUUM app INTO $f", ("$f", file));

                using (var c = Connect(file))
                {
                    Execute(c, "ATTACH DATABASE $f AS hub", ("$f", HubFile));
                    using (var tx = c.BeginTransaction())
                    {
                        Execute(c, "CREATE TEMP TABLE KEEP (CD INTEGER PRIMARY KEY)");
                        foreach (var cd in orders)
                            Execute(c, "INSERT OR IGNORE INTO temp.KEEP VALUES ($cd)", ("$cd", cd));
                        foreach (var sql in KeepOnlyOrders)
                            Execute(c, sql);
                        Execute(c, @"INSERT INTO SEG_USUARIO (CD_USUARIO, DCR_USUARIO, DCR_LOGIN, DCR_SENHA, CD_LANGUAGE, FLAG_LIDER, FLAG_CONFIG, FLAG_ADD_REMOVE_PARCELA)
                                     SELECT CD_USUARIO, DCR_USUARIO, DCR_LOGIN, DCR_SENHA, CD_LANGUAGE, FLAG_LIDER, FLAG_CONFIG, FLAG_ADD_REMOVE_PARCELA
                                     FROM hub.USUARIO WHERE CD_EMPRESA = $e", ("$e", cdEmpresa));
                        tx.Commit();
                    }
                    Execute(c, "DETACH DATABASE hub");
                    Execute(c, "PRAGMA journal_mode = DELETE");
                    Execute(c, "VACUUM"); // leaves no trace of the deleted rows
                }

                var bytes = File.ReadAllBytes(file);
                // A new file change counter (header offsets 24 and 92), so a connection the app still
                // holds on the file it overwrites drops its page cache.
                uint counter = (uint)System.Threading.Interlocked.Increment(ref changeCounter);
                foreach (int offset in new[] { 24, 92 })
                {
                    bytes[offset] = (byte)(counter >> 24);
                    bytes[offset + 1] = (byte)(counter >> 16);
                    bytes[offset + 2] = (byte)(counter >> 8);
                    bytes[offset + 3] = (byte)counter;
                }
                return bytes;
            }
            finally
            {
                File.Delete(file);
                File.Delete(file + "-journal");
            }
        }
    }
}
