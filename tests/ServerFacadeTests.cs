/*
 * Checks ServerFacade against rows seeded directly into a fresh database. The areas covered are
 * web-category imports for products and SKUs, promotion lookup by business variable, deletion of
 * reconciliation entries by file, branch validation and space properties, and sync alerts built
 * from merge subscriptions and opening schedules. Constructors seed the rows that every test in a
 * class needs. Results are read back with Leer, so they show what was committed, not only what the
 * facade returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MileLio.Commons.Exceptions;
using MileLio.Entities;
using Xunit;

namespace MileLio.Server.BL.Tests
{
    public class CategoriasWebTests : BaseDePrueba
    {
        /// <summary>
        /// P1 and P2 are the only known internal codes, and 779001 is the only known barcode,
        /// belonging to SKU 10.
        /// </summary>
        public CategoriasWebTests()
        {
            Ejecutar("INSERT INTO Producto (ID_Producto, CodigoInterno) VALUES (@p0, @p1), (@p2, @p3)", 1, "P1", 2, "P2");
            Ejecutar("INSERT INTO ALL_SKU_INFO (ID_SKU, Codigo_Barras) VALUES (@p0, @p1)", 10, "779001");
        }

        [Fact]
        public void MassiveImportProductWeb_AltaConValoresPorDefecto()
        {
            Facade.MassiveImportProductWeb(new List<CategoriaWebProductoDTO>
            {
                new CategoriaWebProductoDTO { CODIGO_INTERNO = "P1", WEB = "tienda", VAL_CAT_1 = "Bebidas", NOMBRE_PRODUCTO = "Agua" },
                new CategoriaWebProductoDTO { CODIGO_INTERNO = "P2", WEB = "tienda", HABILITADO = false, PRIORIDAD_HOME = 3 },
            });

            var filas = Leer("SELECT * FROM CATEGORIAS_WEB ORDER BY Id_Producto").Rows;
            Assert.Equal(2, filas.Count);
            // Trace for P1: VAL_CAT_1 "Bebidas" is given, null VAL_CAT_10 becomes "", null
            // HABILITADO becomes true, the three null numbers become 0, and "Agua" is kept;
            // integers are read back as long.
            Assert.Equal(new object[] { "Bebidas", "", true, 0L, 0L, 0L, "Agua" }, new[] { "VAL_CAT_1", "VAL_CAT_10", "HABILITADO", "PRIORIDAD_HOME", "PRIORIDAD_CATEGORIA", "Stock_Seguridad", "NOMBRE_PRODUCTO" }.Select(c => filas[0][c]));
            Assert.Equal(false, filas[1]["HABILITADO"]);
            Assert.Equal(3L, filas[1]["PRIORIDAD_HOME"]);
        }

        [Fact]
        public void MassiveImportProductWeb_FilaExistente_NuloConservaVacioPisaNombreEnBlancoConserva()
        {
            // The stored row starts as A, B, enabled, 5, 6, 7, "Viejo" and "C1".
            Ejecutar("INSERT INTO CATEGORIAS_WEB (Id_Producto, WEB, VAL_CAT_1, VAL_CAT_2, HABILITADO, PRIORIDAD_HOME, PRIORIDAD_CATEGORIA, Stock_Seguridad, NOMBRE_PRODUCTO, CodeECommerce) VALUES (1, 'tienda', 'A', 'B', 1, 5, 6, 7, 'Viejo', 'C1')");

            // Expected merge: null VAL_CAT_1 keeps "A", "" overwrites "B", false and 9 overwrite
            // their fields, a blank name keeps "Viejo", "C2" replaces "C1", and the null
            // priorities keep 5 and 6.
            Facade.MassiveImportProductWeb(new List<CategoriaWebProductoDTO>
            {
                new CategoriaWebProductoDTO { CODIGO_INTERNO = "P1", WEB = "tienda", VAL_CAT_2 = "", HABILITADO = false, STOCK_SEGURIDAD = 9, NOMBRE_PRODUCTO = " ", CODEECOMMERCE = "C2" },
            });
            // A null WEB is the same web as the stored empty one.
            Ejecutar("INSERT INTO CATEGORIAS_WEB (Id_Producto, WEB, VAL_CAT_1, HABILITADO, PRIORIDAD_HOME, PRIORIDAD_CATEGORIA, Stock_Seguridad) VALUES (2, '', 'A', 1, 0, 0, 0)");
            // The null WEB has to find the stored '' row, so VAL_CAT_1 is updated in place and no
            // second row is inserted for P2.
            Facade.MassiveImportProductWeb(new List<CategoriaWebProductoDTO> { new CategoriaWebProductoDTO { CODIGO_INTERNO = "P2", VAL_CAT_1 = "N" } });
            Assert.Equal("N", Leer("SELECT VAL_CAT_1 FROM CATEGORIAS_WEB WHERE Id_Producto = 2").Rows.Cast<System.Data.DataRow>().Single()[0]);

            var fila = Leer("SELECT * FROM CATEGORIAS_WEB WHERE Id_Producto = 1").Rows.Cast<System.Data.DataRow>().Single();
            Assert.Equal(new object[] { "A", "", false, 5L, 6L, 9L, "Viejo", "C2" }, new[] { "VAL_CAT_1", "VAL_CAT_2", "HABILITADO", "PRIORIDAD_HOME", "PRIORIDAD_CATEGORIA", "Stock_Seguridad", "NOMBRE_PRODUCTO", "CodeECommerce" }.Select(c => fila[c]));
        }

        [Fact]
        public void MassiveImportProductWeb_DosEntradasDelMismoProductoYWebSeUnen()
        {
            // Entries for the same product and web are expected to merge in input order: X comes
            // from the first entry, and the second entry's Y overwrites Z.
            Facade.MassiveImportProductWeb(new List<CategoriaWebProductoDTO>
            {
                new CategoriaWebProductoDTO { CODIGO_INTERNO = "P2", WEB = "tienda", VAL_CAT_1 = "X", VAL_CAT_2 = "Z" },
                new CategoriaWebProductoDTO { CODIGO_INTERNO = "P2", WEB = "tienda", VAL_CAT_2 = "Y" },
            });

            var fila = Leer("SELECT * FROM CATEGORIAS_WEB").Rows.Cast<System.Data.DataRow>().Single();
            Assert.Equal("X", fila["VAL_CAT_1"]);
            Assert.Equal("Y", fila["VAL_CAT_2"]);
        }

        [Fact]
        public void MassiveImport_CodigoDesconocidoRechazaTodaLaImportacion()
        {
            // The message is expected to end with the unknown codes in input order, joined by ";",
            // so this batch gives "NO1;NO2".
            var ex = Assert.Throws<BusinessException>(() => Facade.MassiveImportProductWeb(new List<CategoriaWebProductoDTO>
            {
                new CategoriaWebProductoDTO { CODIGO_INTERNO = "P1", WEB = "tienda" },
                new CategoriaWebProductoDTO { CODIGO_INTERNO = "NO1", WEB = "tienda" },
                new CategoriaWebProductoDTO { CODIGO_INTERNO = "NO2", WEB = "tienda" },
            }));
            Assert.EndsWith(": NO1;NO2", ex.Message);
            Assert.Throws<BusinessException>(() => Facade.MassiveImportSKUWeb(new List<CategoriaWebSKUDTO>
            {
                new CategoriaWebSKUDTO { CODIGO_BARRAS = "779001", WEB = "tienda" },
                new CategoriaWebSKUDTO { CODIGO_BARRAS = "000", WEB = "tienda" },
            }));

            // Both tables stay empty, which shows that the known entry in each rejected batch was
            // not stored either.
            Assert.Equal(0L, Leer("SELECT (SELECT COUNT(*) FROM CATEGORIAS_WEB) + (SELECT COUNT(*) FROM CATEGORIAS_WEB_SKU)").Rows[0][0]);
        }

        [Fact]
        public void MassiveImportSKUWeb_AltaYLuegoActualizacion()
        {
            // The first import inserts the row with priority 2, and the second updates the same
            // row, adding stock 4 and a name.
            Facade.MassiveImportSKUWeb(new List<CategoriaWebSKUDTO> { new CategoriaWebSKUDTO { CODIGO_BARRAS = "779001", WEB = "tienda", VAL_CAT_1 = "Lacteos", PRIORIDAD_SKU_1 = 2 } });
            Facade.MassiveImportSKUWeb(new List<CategoriaWebSKUDTO> { new CategoriaWebSKUDTO { CODIGO_BARRAS = "779001", WEB = "tienda", STOCK_SEGURIDAD = 4, NOMBRE_SKU = "Yogur" } });

            var fila = Leer("SELECT * FROM CATEGORIAS_WEB_SKU").Rows.Cast<System.Data.DataRow>().Single();
            // Id_SKU 10 is resolved from barcode 779001; "Lacteos" and 2 survive the second
            // import, and the untouched PRIORIDAD_SKU_2 stays at its default of 0.
            Assert.Equal(new object[] { 10L, "Lacteos", true, 2L, 0L, 4L, "Yogur" }, new[] { "Id_SKU", "VAL_CAT_1", "HABILITADO", "PRIORIDAD_SKU_1", "PRIORIDAD_SKU_2", "Stock_Seguridad", "NOMBRE_SKU" }.Select(c => fila[c]));

            // Entries with no WEB are stored, and found again, under the empty web.
            Facade.MassiveImportSKUWeb(new List<CategoriaWebSKUDTO> { new CategoriaWebSKUDTO { CODIGO_BARRAS = "779001", VAL_CAT_1 = "A" }, new CategoriaWebSKUDTO { CODIGO_BARRAS = "779001", VAL_CAT_2 = "B" } });
            Assert.Equal(new object[] { "A", "B" }, Leer("SELECT VAL_CAT_1, VAL_CAT_2 FROM CATEGORIAS_WEB_SKU WHERE WEB = ''").Rows.Cast<System.Data.DataRow>().Single().ItemArray);
        }
    }

    public class PromocionesTests : BaseDePrueba
    {
        [Fact]
        public void GetPromocionesQueUilizanVariableNegocio_BuscaEnLosTresTextosSinMayusculas()
        {
            // The variable appears once in each of the three texts, each time with different
            // casing; "Otra" holds only TOTAL without the $ prefix and must not match.
            Ejecutar("INSERT INTO Promocion (Nombre, TextoCondicion, TextoCADA, TextoAccion) VALUES (@p0, @p1, '', ''), (@p2, '', @p3, ''), (@p4, '', '', @p5), (@p6, 'TOTAL', '', '')",
                "Condicion", "SI $Total_Compra > 100", "Cada", "$TOTAL_COMPRA", "Accion", "descuento de $total_compra", "Otra");

            // The expected order follows insertion order, and the lowercase-and-uppercase argument
            // must still match every casing.
            Assert.Equal(new[] { "Condicion", "Cada", "Accion" }, Facade.GetPromocionesQueUilizanVariableNegocio("$total_Compra"));
        }

        [Fact]
        public void ErrorQueNoEsDeNegocio_SeEnvuelveConElOriginal()
        {
            // Assert.Throws<Exception> requires the exact type, so this also checks that the error
            // is not passed through as a BusinessException.
            var ex = Assert.Throws<Exception>(() => Facade.GetPromocionesQueUilizanVariableNegocio(null));
            Assert.IsType<NullReferenceException>(ex.InnerException);
        }
    }

    public class ConciliacionTests : BaseDePrueba
    {
        [Fact]
        public void EliminarArchivoConciliacion_BorraSoloLasEntradasDelArchivo()
        {
            // Rows 1 and 2 share /in/a.csv, and row 3 belongs to another file.
            Ejecutar("INSERT INTO Conciliacion_Tarjetas (ID_Conciliacion, Archivo) VALUES (1, @p0), (2, @p0), (3, @p1)", "/in/a.csv", "/in/b.csv");

            // The returned count is the number of rows deleted; an unknown file gives 0 rather
            // than an error.
            Assert.Equal(2, Facade.EliminarArchivoConciliacion("/in/a.csv"));
            Assert.Equal(0, Facade.EliminarArchivoConciliacion("/in/otro.csv"));
            Assert.Equal("/in/b.csv", Leer("SELECT Archivo FROM Conciliacion_Tarjetas").Rows.Cast<System.Data.DataRow>().Single()[0]);
        }
    }

    public class SucursalesTests : BaseDePrueba
    {
        public SucursalesTests()
        {
            // Branch 1 is Centro and branch 2 is Norte, so the results are keyed by these names.
            Ejecutar("INSERT INTO Sucursal (ID_Sucursal, Nombre) VALUES (1, 'Centro'), (2, 'Norte')");
        }

        private void Propiedad(long sucursal, string clave, string valor)
        {
            // ID_POS is left unset, so these rows are branch-level properties with a NULL ID_POS.
            Ejecutar("INSERT INTO Propiedades_Sucursal (ID_SUCURSAL, Clave, Valor, EDITABLE_USUARIO) VALUES (@p0, @p1, @p2, 0)", sucursal, clave, valor);
        }

        [Fact]
        public void GetCurrentSincroControlStatus_RequestSeMuestraComoSolicitada()
        {
            Propiedad(1, "PROPIEDAD_SUCURSAL_VALIDATION", "REQUEST");
            Propiedad(2, "PROPIEDAD_SUCURSAL_VALIDATION", "OK 2026-12-01");
            Propiedad(2, "PROPIEDAD_SUCURSAL_ESPACIO", "10 GB");

            var estados = Facade.GetCurrentSincroControlStatus();

            // REQUEST is shown as "Validación Solicitada", other values pass through unchanged,
            // and the space key is left out of the status.
            Assert.Equal(new Dictionary<string, string> { { "Centro", "Validación Solicitada" }, { "Norte", "OK 2026-12-01" } }, estados);
        }

        [Fact]
        public void GetCurrentSpaceData_DevuelveElValorDeCadaSucursal()
        {
            Propiedad(1, "PROPIEDAD_SUCURSAL_ESPACIO", "12 GB");
            Propiedad(2, "PROPIEDAD_SUCURSAL_ESPACIO", "3 GB");
            Propiedad(2, "PROPIEDAD_SUCURSAL_VALIDATION", "REQUEST");

            // Only the space key is read here; the validation row of branch 2 does not appear.
            Assert.Equal(new Dictionary<string, string> { { "Centro", "12 GB" }, { "Norte", "3 GB" } }, Facade.GetCurrentSpaceData());
        }

        [Fact]
        public void SendSincroControlRequest_InsertaYLuegoActualizaLaFilaDeLaSucursal()
        {
            Assert.Equal("Validación Solicitada", Facade.SendSincroControlRequest("Centro"));
            Ejecutar("UPDATE Propiedades_Sucursal SET Valor = 'OK' WHERE ID_SUCURSAL = 1");
            // After the stored value is changed to OK, a second request must update that same row,
            // which the count of 1 below confirms.
            Assert.Equal("Validación Solicitada", Facade.SendSincroControlRequest("Centro"));

            Assert.Equal(1L, Leer("SELECT COUNT(*) FROM Propiedades_Sucursal WHERE ID_SUCURSAL = 1 AND ID_POS IS NULL").Rows[0][0]);
            Assert.Equal(new Dictionary<string, string> { { "Centro", "Validación Solicitada" } }, Facade.GetCurrentSincroControlStatus());
            // A branch name with no Sucursal row gives "ERROR".
            Assert.Equal("ERROR", Facade.SendSincroControlRequest("Sin Sucursal"));
        }
    }

    public class SincronizacionTests : BaseDePrueba
    {
        /// <summary>
        /// Captured once, so the sync times and today's schedule column refer to the same moment.
        /// </summary>
        private readonly DateTime ahora = DateTime.Now;

        private void Suscripcion(string servidor, int tipo, DateTime ultimaSync)
        {
            // Every subscription has pubid P1, which is the link to the publication name seeded in
            // the test.
            Ejecutar("INSERT INTO sysmergesubscriptions (pubid, subscriber_server, db_name, description, subscriber_type, SchemaVersion, last_sync_summary, last_sync_date) VALUES ('P1', @p0, 'base', '', @p1, 3, 'ok', @p2)", servidor, tipo, ultimaSync);
        }

        // The full schedule covers the whole day and the partial one a single second at midnight.
        private void Horario(string servidor, int tipoHoy, int tipoOtrosDias)
        {
            // Index 0 to 6 follows DayOfWeek, where Sunday is 0, which matches the
            // Domingo-to-Sabado column order; only today's column receives tipoHoy.
            var tipos = Enumerable.Range(0, 7).Select(dia => (object)(dia == (int)ahora.DayOfWeek ? tipoHoy : tipoOtrosDias));
            Ejecutar("INSERT INTO Config_Alertas_Sync (subscriber_server, db_name, Horario_Completo_Apertura, Horario_Completo_Cierre, Horario_Parcial_Apertura, Horario_Parcial_Cierre, Tipo_Horario_Domingo, Tipo_Horario_Lunes, Tipo_Horario_Martes, Tipo_Horario_Miercoles, Tipo_Horario_Jueves, Tipo_Horario_Viernes, Tipo_Horario_Sabado) VALUES (@p0, 'base', '00:00:00', '23:59:59', '00:00:00', '00:00:01', @p1, @p2, @p3, @p4, @p5, @p6, @p7)",
                new object[] { servidor }.Concat(tipos).ToArray());
        }

        [Fact]
        public void GetAlertasSincronizacion_SuscripcionesLocalesDeLosUltimos30Dias()
        {
            Ejecutar("INSERT INTO sysmergepublications (pubid, name) VALUES ('P1', 'Publicacion')");
            Suscripcion("abierta", 2, ahora.AddMinutes(-90));
            Suscripcion("cerrada", 2, ahora.AddHours(-5));
            Suscripcion("parcial", 2, ahora.AddHours(-5));
            Suscripcion("sinconfig", 2, ahora.AddDays(-2));
            Suscripcion("vieja", 2, ahora.AddDays(-40));
            Suscripcion("remota", 1, ahora.AddMinutes(-5));
            // Type 1 today selects the full-day window, so "abierta" is open; type 0 means closed;
            // type 2 selects the one-second partial window, so "parcial" is expected closed.
            Horario("abierta", 1, 0);
            Horario("cerrada", 0, 1);
            Horario("parcial", 2, 1);

            var filas = Facade.GetAlertasSincronizacion().Rows.Cast<System.Data.DataRow>().ToDictionary(r => (string)r["subscriber_server"]);

            // "vieja", synced 40 days ago, and "remota", of subscriber type 1, must be left out.
            Assert.Equal(new[] { "abierta", "cerrada", "parcial", "sinconfig" }, filas.Keys.OrderBy(k => k));
            Assert.Equal("Publicacion", filas["abierta"]["name"]);
            // Ninety minutes have passed; 91 is allowed because a minute boundary can be crossed
            // while the test runs.
            Assert.InRange((long)filas["abierta"]["Minutos_Sin_Sync"], 90, 91);
            // Hours count hour boundaries crossed: at 14:10 the sync was at 12:40, crossing 13:00
            // and 14:00, which gives 2; at 14:40 the sync was at 13:10, crossing only 14:00, which
            // gives 1.
            Assert.Equal(ahora.Minute < 30 ? 2L : 1L, filas["abierta"]["Horas_Sin_Sync"]);
            Assert.Equal(new[] { "Abierta Ahora", "Cerrada Ahora", "Cerrada Ahora", "Cerrada Ahora" }, new[] { "abierta", "cerrada", "parcial", "sinconfig" }.Select(s => filas[s]["Sucursal_Abierta_Ahora"]));
            // A subscription with no Config_Alertas_Sync row is still listed, with NULL schedule
            // columns, and counts as closed.
            Assert.Equal(DBNull.Value, filas["sinconfig"]["Horario_Completo_Apertura"]);
        }
    }
}
