/*
 * Builds a new database in a fresh temporary folder from Schema.sql and seeds two products, one
 * branch and one promotion. It then calls ServerFacade for a web-category import, a promotion
 * lookup, a validation request and a status read, printing each result. The seeding connection is
 * closed before the facade is created, so every facade job opens its own connection to the same
 * file.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;
using MileLio.Entities;
using MileLio.Server.BL;

namespace MileLio.Ejemplo
{
    /// <summary>
    /// What the central server does with ServerFacade, on a database made from the schema script.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // CreateTempSubdirectory returns a new empty folder on each run, so the schema script
            // runs on a new file and the seed inserts do not collide with earlier rows.
            var connectionString = "Data Source=" + Path.Combine(Directory.CreateTempSubdirectory("milelio").FullName, "central.db");
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                // The script is split at lines holding only GO, matched case-sensitively as
                // written, and blank pieces are skipped; for example "A\nGO\nB" runs A and then B.
                foreach (var lote in Regex.Split(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Schema.sql")), @"^\s*GO\s*$", RegexOptions.Multiline))
                    if (lote.Trim().Length > 0)
                        Ejecutar(connection, lote);
                // These internal codes are the CODIGO_INTERNO values the import below names, and
                // the tests expect an import naming an unknown code to be rejected as a whole.
                Ejecutar(connection, "INSERT INTO Producto (ID_Producto, CodigoInterno) VALUES (@p0, @p1), (@p2, @p3)", 1, "AGUA500", 2, "JUGO1L");
                Ejecutar(connection, "INSERT INTO Sucursal (ID_Sucursal, Nombre) VALUES (@p0, @p1)", 1, "Centro");
                // The condition text holds $TOTAL_COMPRA in upper case, while the lookup below
                // asks for it in lower case; the tests expect the match to ignore case.
                Ejecutar(connection, "INSERT INTO Promocion (Nombre, TextoCondicion, TextoCADA, TextoAccion) VALUES (@p0, @p1, @p2, @p3)", "Verano", "SI $TOTAL_COMPRA > 5000", "", "10% de descuento");
            }

            var facade = new ServerFacade { ConnectionString = connectionString, CallerUser = "central", Empresa = 1, Sucursal = 1 };

            facade.MassiveImportProductWeb(new List<CategoriaWebProductoDTO>
            {
                new CategoriaWebProductoDTO { CODIGO_INTERNO = "AGUA500", WEB = "tienda", VAL_CAT_1 = "Bebidas", NOMBRE_PRODUCTO = "Agua 500 ml" },
                new CategoriaWebProductoDTO { CODIGO_INTERNO = "JUGO1L", WEB = "tienda", VAL_CAT_1 = "Bebidas", PRIORIDAD_HOME = 1 },
            });
            Console.WriteLine("Categorías web importadas para AGUA500 y JUGO1L");
            Console.WriteLine("Promociones que usan $TOTAL_COMPRA: " + string.Join(", ", facade.GetPromocionesQueUilizanVariableNegocio("$total_compra")));
            // "Centro" must equal the Nombre seeded above; the tests expect "ERROR" for a name no
            // branch has.
            Console.WriteLine("Solicitud de validación para Centro: " + facade.SendSincroControlRequest("Centro"));
            foreach (var estado in facade.GetCurrentSincroControlStatus())
                Console.WriteLine("Estado de " + estado.Key + ": " + estado.Value);
        }

        private static void Ejecutar(SqlConnection connection, string sql, params object[] valores)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                // Values bind to @p0, @p1 and so on in argument order, so each SQL text must
                // number its placeholders from 0 in the order the values are passed.
                for (int i = 0; i < valores.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, valores[i]);
                command.ExecuteNonQuery();
            }
        }
    }
}
