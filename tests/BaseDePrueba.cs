/*
 * Gives each derived test class its own database file, named by a new GUID under the temp path and
 * built from Schema.sql in the constructor. Ejecutar and Leer reach the file directly, so tests
 * can seed rows and check results without going through the facade. Dispose clears pooled
 * connections and then deletes the file.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;
using MileLio.Server.BL;

namespace MileLio.Server.BL.Tests
{
    /// <summary>
    /// A fresh database made from the schema script, and a ServerFacade set up on it as the
    /// central server does.
    /// </summary>
    public class BaseDePrueba : IDisposable
    {
        private readonly string archivo = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        protected readonly ServerFacade Facade;

        public BaseDePrueba()
        {
            foreach (var lote in Regex.Split(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Schema.sql")), @"^\s*GO\s*$", RegexOptions.Multiline))
                if (lote.Trim().Length > 0)
                    Ejecutar(lote);
            // The facade points at the same file that Ejecutar and Leer use, so it sees the rows
            // the tests seed.
            Facade = new ServerFacade { ConnectionString = "Data Source=" + archivo, CallerUser = "prueba", Empresa = 1, Sucursal = 1 };
        }

        /// <summary>
        /// Runs sql with the values bound to @p0, @p1, ...
        /// </summary>
        protected void Ejecutar(string sql, params object[] valores)
        {
            using (var connection = new SqlConnection("Data Source=" + archivo))
            using (var command = new SqlCommand(sql, connection))
            {
                // A null value is bound as DBNull, so tests can insert SQL NULLs through the same
                // placeholders.
                for (int i = 0; i < valores.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, valores[i] ?? DBNull.Value);
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        protected DataTable Leer(string sql)
        {
            var tabla = new DataTable();
            // The adapter opens and closes the connection itself during Fill.
            using (var adapter = new SqlDataAdapter(sql, new SqlConnection("Data Source=" + archivo)))
                adapter.Fill(tabla);
            return tabla;
        }

        public void Dispose()
        {
            // Clearing the pools first means no pooled connection still holds the file when
            // File.Delete runs.
            SqlConnection.ClearAllPools();
            File.Delete(archivo);
        }
    }
}
