/*
 * Bulk-maintains per-web catalogue rows for products and SKUs, looks up promotions by text, and
 * reads and writes per-branch sync and validation status for the server side. Most public methods
 * follow the same pattern: open a fresh context with CreateNewContext, do the work inside a using
 * block, and rethrow any exception as whatever BLExceptionHandler.HandleException returns. The two
 * import methods first resolve the external codes to database IDs through the context. They then
 * load the matching rows into a DataTable over a raw SqlConnection, merge the input into it, and
 * write it back with a SqlDataAdapter. SendSincroControlRequest writes the 'REQUEST' value that
 * GetCurrentSincroControlStatus later shows as "Validación Solicitada".
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MileLio.Commons.Exceptions;
using MileLio.Common.BL;
using MileLio.Common.BL.Utils;
using MileLio.Entities;
using MileLio.Commons.Utils;
using MileLio.Entities.Promos;
using MileLio.Common.BL.Configuracion;
using System.Data.SqlClient;


namespace MileLio.Server.BL
{
    public partial class ServerFacade : CommonFacade
    {
        /// <summary>
        /// Maps a local VAT rate in percent to an integer code by exact decimal comparison, and
        /// throws ErrorDeProgramacionException for any rate not listed. Decimal equality ignores
        /// scale, so 21m and 21.00m both return 5, while 21.5m reaches the throw.
        /// </summary>
        private static int ConvertCodAlicuotaAFIP(decimal alicuotaLocal)
        {
            if (alicuotaLocal == 0) return 3;
            if (alicuotaLocal == 10.50m) return 4;
            if (alicuotaLocal == 21.00m) return 5;
            if (alicuotaLocal == 27.00m) return 6;
            if (alicuotaLocal == 5.00m) return 8;
            if (alicuotaLocal == 2.50m) return 9;
            throw new ErrorDeProgramacionException(StringUtils.FormatString("No se definió la transformación para la alicuota {0}", alicuotaLocal));
        }


        /// <summary>
        /// Runs the manager's EliminarArchivoConciliacion with the caller's user, company and
        /// branch, commits the context, and returns the count the manager reported.
        /// </summary>
        public int EliminarArchivoConciliacion(string path)
        {
            try
            {
                using (var context = CreateNewContext())
                {
                    var mgr = new ConfiguracionMgr(context, CallerUser, Empresa, Sucursal);
                    int Cant = mgr.EliminarArchivoConciliacion(path);
                    // Commits pending context changes only after the manager call returns. If that
                    // call throws, nothing is saved and the exception goes to the handler.
                    context.SaveChanges();
                    return Cant;
                }
            }
            catch (Exception eBase)
            {
                // The handler's return value is what propagates, so callers see its exception type
                // rather than the raw one.
                throw BLExceptionHandler.HandleException(eBase);
            }
        }

        /// <summary>
        /// Upserts CATEGORIAS_WEB rows keyed by product ID and WEB. Null fields on an existing row
        /// keep the stored value, while a new row gets defaults. Every product code must exist
        /// before anything is written.
        /// </summary>
        public void MassiveImportProductWeb(List<CategoriaWebProductoDTO> products)
        {
            try
            {
                // An empty list has nothing to import, and would leave the IN lists below empty.
                if (!products.Any()) return;
                using (var context = CreateNewContext())
                {
                    // Resolves the distinct CODIGO_INTERNO values to IDProducto in one query.
                    // ToDictionary throws if two products share a CodigoInterno.
                    var codsProductos = products.Select(x => x.CODIGO_INTERNO).Distinct().ToList();
                    var codsProductoDic = context.EmptyProductoSet.Where(x => codsProductos.Contains(x.CodigoInterno)).ToDictionary(x => x.CodigoInterno, x => x.IDProducto);
                    // Any unresolved code aborts the whole import before the table is touched. For
                    // example, input codes A, B and C with only A and B found raise a
                    // BusinessException whose message lists C.
                    var notFoundProducts = codsProductos.Except(codsProductoDic.Keys).ToList();
                    if (notFoundProducts.Any())
                    {
                        throw new BusinessException("Los siguientes códigos de producto no fueron encontrados: " + notFoundProducts.Flatten(";"));
                    }
                    using (var connection = context.GetSqlConnection())
                    {
                        connection.Open();
                        var catProductosTbl = new DataTable();
                        // The product IDs come from the lookup above and are joined straight into
                        // the IN list, while WEB values are bound as parameters. For example, webs
                        // "" and "shopA" become "@web0,@web1".
                        var idsProd = string.Join(",", codsProductoDic.Values);
                        // A null WEB becomes "" so that it can be sent as a parameter value. The
                        // lookup and the new rows below use "" for it too.
                        var websList = products.Select(p => p.WEB ?? "").Distinct().ToList();
                        var webs = string.Join(",", websList.Select((w, i) => "@web" + i));
                        var query = " SELECT Id_Producto, WEB, VAL_CAT_1, VAL_CAT_2, VAL_CAT_3, VAL_CAT_4, VAL_CAT_5, VAL_CAT_6, VAL_CAT_7, VAL_CAT_8, VAL_CAT_9, VAL_CAT_10,HABILITADO, PRIORIDAD_HOME, PRIORIDAD_CATEGORIA, Stock_Seguridad, NOMBRE_PRODUCTO, CodeECommerce  FROM CATEGORIAS_WEB WHERE Id_Producto IN (" + idsProd + ") AND WEB IN (" + webs + ")";
                        using (var adapter = new System.Data.SqlClient.SqlDataAdapter(query, connection))
                        {
                            for (int i = 0; i < websList.Count; i++)
                                adapter.SelectCommand.Parameters.AddWithValue("@web" + i, websList[i]);
                            adapter.Fill(catProductosTbl);
                            // The composite key is set after Fill so that Rows.Find can match on
                            // (Id_Producto, WEB). Rows.Find also finds rows added earlier in this
                            // loop. Two input entries with the same code and web therefore update
                            // one row, and the later non-null values win.
                            catProductosTbl.PrimaryKey = new DataColumn[] { catProductosTbl.Columns["Id_Producto"], catProductosTbl.Columns["WEB"] };
                            foreach (var prod in products)
                            {
                                var row = catProductosTbl.Rows.Find(new object[] { codsProductoDic[prod.CODIGO_INTERNO], prod.WEB ?? "" });
                                if (row != null)
                                {
                                    // The ?? keeps the stored value when the DTO field is null,
                                    // which allows a partial update. An empty string is not null,
                                    // so "" does overwrite.
                                    row["VAL_CAT_1"] = prod.VAL_CAT_1 ?? row["VAL_CAT_1"];
                                    row["VAL_CAT_2"] = prod.VAL_CAT_2 ?? row["VAL_CAT_2"];
                                    row["VAL_CAT_3"] = prod.VAL_CAT_3 ?? row["VAL_CAT_3"];
                                    row["VAL_CAT_4"] = prod.VAL_CAT_4 ?? row["VAL_CAT_4"];
                                    row["VAL_CAT_5"] = prod.VAL_CAT_5 ?? row["VAL_CAT_5"];
                                    row["VAL_CAT_6"] = prod.VAL_CAT_6 ?? row["VAL_CAT_6"];
                                    row["VAL_CAT_7"] = prod.VAL_CAT_7 ?? row["VAL_CAT_7"];
                                    row["VAL_CAT_8"] = prod.VAL_CAT_8 ?? row["VAL_CAT_8"];
                                    row["VAL_CAT_9"] = prod.VAL_CAT_9 ?? row["VAL_CAT_9"];
                                    row["VAL_CAT_10"] = prod.VAL_CAT_10 ?? row["VAL_CAT_10"];
                                    row["HABILITADO"] = prod.HABILITADO ?? row["HABILITADO"];
                                    row["PRIORIDAD_HOME"] = prod.PRIORIDAD_HOME ?? row["PRIORIDAD_HOME"];
                                    row["PRIORIDAD_CATEGORIA"] = prod.PRIORIDAD_CATEGORIA ?? row["PRIORIDAD_CATEGORIA"];
                                    row["Stock_Seguridad"] = prod.STOCK_SEGURIDAD ?? row["Stock_Seguridad"];
                                    // Unlike the VAL_CAT fields, a name that is empty or only
                                    // whitespace also keeps the stored value, and the same holds
                                    // for CodeECommerce on the next line.
                                    row["NOMBRE_PRODUCTO"] = prod.NOMBRE_PRODUCTO.IsNullOrWhiteSpace() ? row["NOMBRE_PRODUCTO"] : prod.NOMBRE_PRODUCTO;
                                    row["CodeECommerce"] = prod.CODEECOMMERCE.IsNullOrWhiteSpace() ? row["CodeECommerce"] : prod.CODEECOMMERCE;
                                }
                                else
                                {
                                    // New rows get "" for missing texts and HABILITADO defaults to
                                    // true. Priorities and safety stock take their type's default,
                                    // which is zero for numbers. CodeECommerce is assigned as
                                    // given, even when null.
                                    var newRow = catProductosTbl.NewRow();
                                    newRow["Id_Producto"] = codsProductoDic[prod.CODIGO_INTERNO];
                                    newRow["WEB"] = prod.WEB ?? "";
                                    newRow["VAL_CAT_1"] = prod.VAL_CAT_1 ?? "";
                                    newRow["VAL_CAT_2"] = prod.VAL_CAT_2 ?? "";
                                    newRow["VAL_CAT_3"] = prod.VAL_CAT_3 ?? "";
                                    newRow["VAL_CAT_4"] = prod.VAL_CAT_4 ?? "";
                                    newRow["VAL_CAT_5"] = prod.VAL_CAT_5 ?? "";
                                    newRow["VAL_CAT_6"] = prod.VAL_CAT_6 ?? "";
                                    newRow["VAL_CAT_7"] = prod.VAL_CAT_7 ?? "";
                                    newRow["VAL_CAT_8"] = prod.VAL_CAT_8 ?? "";
                                    newRow["VAL_CAT_9"] = prod.VAL_CAT_9 ?? "";
                                    newRow["VAL_CAT_10"] = prod.VAL_CAT_10 ?? "";
                                    newRow["HABILITADO"] = prod.HABILITADO.GetValueOrDefault(true);
                                    newRow["PRIORIDAD_HOME"] = prod.PRIORIDAD_HOME.GetValueOrDefault();
                                    newRow["PRIORIDAD_CATEGORIA"] = prod.PRIORIDAD_CATEGORIA.GetValueOrDefault();
                                    newRow["Stock_Seguridad"] = prod.STOCK_SEGURIDAD.GetValueOrDefault();
                                    newRow["NOMBRE_PRODUCTO"] = prod.NOMBRE_PRODUCTO ?? "";
                                    newRow["CodeECommerce"] = prod.CODEECOMMERCE;
                                    catProductosTbl.Rows.Add(newRow);
                                }
                            }
                            // The builder derives INSERT and UPDATE statements from the SELECT
                            // above. GetUpdateCommand throws InvalidOperationException unless that
                            // table exposes a primary key or unique column.
                            var cb = new SqlCommandBuilder(adapter);
                            adapter.InsertCommand = cb.GetInsertCommand();
                            adapter.UpdateCommand = cb.GetUpdateCommand();

                            // Update sends an INSERT for each row added in the loop and an UPDATE
                            // for each row it modified. Rows that were loaded but not in the input
                            // are left unchanged.
                            adapter.Update(catProductosTbl);
                        }
                    }
                }
            }
            catch (Exception eBase)
            {
                throw BLExceptionHandler.HandleException(eBase);
            }
        }

        /// <summary>
        /// Does the same upsert as MassiveImportProductWeb, but on CATEGORIAS_WEB_SKU keyed by SKU
        /// ID and WEB. Input items are resolved by barcode instead of internal code.
        /// </summary>
        public void MassiveImportSKUWeb(List<CategoriaWebSKUDTO> skus)
        {
            try
            {
                // An empty list returns at once, which also keeps the IN lists below from being
                // empty.
                if (!skus.Any()) return;
                using (var context = CreateNewContext())
                {
                    var codsProductos = skus.Select(x => x.CODIGO_BARRAS).Distinct().ToList();
                    // Maps each distinct barcode to ID_SKU. A barcode that appears on two rows of
                    // the SKU set makes ToDictionary throw.
                    var codsProductoDic = context.EmptyALL_SKU_INFO.Where(x => codsProductos.Contains(x.Codigo_Barras)).ToDictionary(x => x.Codigo_Barras, x => x.ID_SKU);
                    var notFoundProducts = codsProductos.Except(codsProductoDic.Keys).ToList();
                    if (notFoundProducts.Any())
                    {
                        throw new BusinessException("Los siguientes códigos de producto no fueron encontrados: " + notFoundProducts.Flatten(";"));
                    }
                    using (var connection = context.GetSqlConnection())
                    {
                        connection.Open();
                        var catProductosTbl = new DataTable();
                        var idsSku = string.Join(",", codsProductoDic.Values);
                        // Null WEB is normalised to "" here, in the Find key and in new rows, so
                        // all three agree.
                        var websList = skus.Select(s => s.WEB ?? "").Distinct().ToList();
                        var webs = string.Join(",", websList.Select((w, i) => "@web" + i));
                        var query = "SELECT Id_SKU, WEB, VAL_CAT_1, VAL_CAT_2, VAL_CAT_3, VAL_CAT_4, VAL_CAT_5, VAL_CAT_6, VAL_CAT_7, VAL_CAT_8, VAL_CAT_9, VAL_CAT_10, HABILITADO, PRIORIDAD_SKU_1, PRIORIDAD_SKU_2, Stock_Seguridad, NOMBRE_SKU, CodeECommerce_Variante FROM CATEGORIAS_WEB_SKU WHERE Id_SKU IN (" + idsSku + ") AND WEB IN (" + webs + ")";
                        using (var adapter = new System.Data.SqlClient.SqlDataAdapter(query, connection))
                        {
                            for (int i = 0; i < websList.Count; i++)
                                adapter.SelectCommand.Parameters.AddWithValue("@web" + i, websList[i]);
                            adapter.Fill(catProductosTbl);

                            // Find matches on (Id_SKU, WEB) across both loaded and newly added
                            // rows, so repeated input lines merge into one row.
                            catProductosTbl.PrimaryKey = new DataColumn[] { catProductosTbl.Columns["Id_SKU"], catProductosTbl.Columns["WEB"] };
                            foreach (var sku in skus)
                            {
                                var row = catProductosTbl.Rows.Find(new object[] { codsProductoDic[sku.CODIGO_BARRAS], sku.WEB ?? "" });
                                if (row != null)
                                {
                                    // Same partial-update rule as for products: a null field keeps
                                    // the stored value, and a non-null value, including "",
                                    // replaces it.
                                    row["VAL_CAT_1"] = sku.VAL_CAT_1 ?? row["VAL_CAT_1"];
                                    row["VAL_CAT_2"] = sku.VAL_CAT_2 ?? row["VAL_CAT_2"];
                                    row["VAL_CAT_3"] = sku.VAL_CAT_3 ?? row["VAL_CAT_3"];
                                    row["VAL_CAT_4"] = sku.VAL_CAT_4 ?? row["VAL_CAT_4"];
                                    row["VAL_CAT_5"] = sku.VAL_CAT_5 ?? row["VAL_CAT_5"];
                                    row["VAL_CAT_6"] = sku.VAL_CAT_6 ?? row["VAL_CAT_6"];
                                    row["VAL_CAT_7"] = sku.VAL_CAT_7 ?? row["VAL_CAT_7"];
                                    row["VAL_CAT_8"] = sku.VAL_CAT_8 ?? row["VAL_CAT_8"];
                                    row["VAL_CAT_9"] = sku.VAL_CAT_9 ?? row["VAL_CAT_9"];
                                    row["VAL_CAT_10"] = sku.VAL_CAT_10 ?? row["VAL_CAT_10"];
                                    row["HABILITADO"] = sku.HABILITADO ?? row["HABILITADO"];
                                    row["PRIORIDAD_SKU_1"] = sku.PRIORIDAD_SKU_1 ?? row["PRIORIDAD_SKU_1"];
                                    row["PRIORIDAD_SKU_2"] = sku.PRIORIDAD_SKU_2 ?? row["PRIORIDAD_SKU_2"];
                                    row["Stock_Seguridad"] = sku.STOCK_SEGURIDAD ?? row["Stock_Seguridad"];
                                    // Blank or whitespace-only NOMBRE_SKU and
                                    // CODEECOMMERCE_VARIANTE values keep the stored ones.
                                    row["NOMBRE_SKU"] = sku.NOMBRE_SKU.IsNullOrWhiteSpace() ? row["NOMBRE_SKU"] : sku.NOMBRE_SKU;
                                    row["CodeECommerce_Variante"] = sku.CODEECOMMERCE_VARIANTE.IsNullOrWhiteSpace() ? row["CodeECommerce_Variante"] : sku.CODEECOMMERCE_VARIANTE;
                                }
                                else
                                {
                                    var newRow = catProductosTbl.NewRow();
                                    newRow["Id_SKU"] = codsProductoDic[sku.CODIGO_BARRAS];
                                    newRow["WEB"] = sku.WEB ?? "";
                                    newRow["VAL_CAT_1"] = sku.VAL_CAT_1 ?? "";
                                    newRow["VAL_CAT_2"] = sku.VAL_CAT_2 ?? "";
                                    newRow["VAL_CAT_3"] = sku.VAL_CAT_3 ?? "";
                                    newRow["VAL_CAT_4"] = sku.VAL_CAT_4 ?? "";
                                    newRow["VAL_CAT_5"] = sku.VAL_CAT_5 ?? "";
                                    newRow["VAL_CAT_6"] = sku.VAL_CAT_6 ?? "";
                                    newRow["VAL_CAT_7"] = sku.VAL_CAT_7 ?? "";
                                    newRow["VAL_CAT_8"] = sku.VAL_CAT_8 ?? "";
                                    newRow["VAL_CAT_9"] = sku.VAL_CAT_9 ?? "";
                                    newRow["VAL_CAT_10"] = sku.VAL_CAT_10 ?? "";
                                    // New SKU rows are enabled unless HABILITADO is given. Both
                                    // priorities and safety stock default to the type's default
                                    // value.
                                    newRow["HABILITADO"] = sku.HABILITADO.GetValueOrDefault(true);
                                    newRow["PRIORIDAD_SKU_1"] = sku.PRIORIDAD_SKU_1.GetValueOrDefault();
                                    newRow["PRIORIDAD_SKU_2"] = sku.PRIORIDAD_SKU_2.GetValueOrDefault();
                                    newRow["Stock_Seguridad"] = sku.STOCK_SEGURIDAD.GetValueOrDefault();
                                    newRow["NOMBRE_SKU"] = sku.NOMBRE_SKU ?? "";
                                    newRow["CodeECommerce_Variante"] = sku.CODEECOMMERCE_VARIANTE;
                                    catProductosTbl.Rows.Add(newRow);
                                }                                
                            }
                            // The generated commands depend on the SELECT's table having a key.
                            // Update then writes the added and modified rows.
                            var cb = new SqlCommandBuilder(adapter);
                            adapter.InsertCommand = cb.GetInsertCommand();                            
                            adapter.UpdateCommand = cb.GetUpdateCommand();                            
                            adapter.Update(catProductosTbl);
                        }
                    }
                }
            }
            catch (Exception eBase)
            {
                throw BLExceptionHandler.HandleException(eBase);
            }
        }

        /// <summary>
        /// Returns the names of promotions whose condition, CADA or action text contains the
        /// variable, ignoring case by upper-casing both sides. For example, "saldo" matches a
        /// condition text containing "Saldo &gt;". A null variable throws on ToUpper, and that
        /// exception goes to the handler.
        /// </summary>
        public List<string> GetPromocionesQueUilizanVariableNegocio(string variable)
        {
            try
            {
                var variableUpper = variable.ToUpper();
                using (var context = CreateNewContext())
                {
                    var promos = context.EmptyPromocionSet.Where(x => x.TextoCondicion.ToUpper().Contains(variableUpper) || x.TextoCADA.ToUpper().Contains(variableUpper) || x.TextoAccion.ToUpper().Contains(variableUpper)).Select(x => x.Nombre).ToList();
                    return promos;
                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }



        /// <summary>
        /// Lists merge-replication subscriptions, joined left-outer to their publication and to
        /// Config_Alertas_Sync. Subscriptions with no alert config still appear, with nulls in
        /// those columns. Minutes and hours since the last sync and an open-or-closed label are
        /// computed on the server at query time.
        /// </summary>
        public DataTable GetAlertasSincronizacion()
        {
            try
            {
                using (var context = CreateNewContext())
                {
                    // Only subscriptions that synced within the last 30 days are returned. In SQL
                    // Server, getdate() minus an integer subtracts days, so a subscriber silent
                    // for 31 days drops out of the result entirely.
                    var DiasFiltroNoSync = 30;

                    var query = @"select s.subscriber_server, s.db_name, s.description , sysmergepublications.name , SchemaVersion , Last_sync_summary ,last_sync_date,  Horario_Completo_Apertura,  Horario_Completo_Cierre	,  Horario_Parcial_Apertura	,  Horario_Parcial_Cierre		,  Tipo_Horario_Domingo		,  Tipo_Horario_Lunes			,  Tipo_Horario_Martes		,  Tipo_Horario_Miercoles		,  Tipo_Horario_Jueves		,  Tipo_Horario_Viernes		,  Tipo_Horario_Sabado		,  Tiempo_Sin_Sincronizar_Envio_Alerta,  Ultimo_Aviso,  DateDiff(minute,last_sync_date,getdate()) Minutos_Sin_Sync,  DateDiff(hour,last_sync_date,getdate())  Horas_Sin_Sync, CASE WHEN dbo.Get_Sucursal_Abierta_AHORA(Horario_Completo_Apertura	,Horario_Completo_Cierre	,  Horario_Parcial_Apertura	,  Horario_Parcial_Cierre		,  Tipo_Horario_Domingo		,  Tipo_Horario_Lunes			,  Tipo_Horario_Martes		,  Tipo_Horario_Miercoles		,  Tipo_Horario_Jueves		,  Tipo_Horario_Viernes		,  Tipo_Horario_Sabado		) =1 THEN 'Abierta Ahora' else 'Cerrada Ahora' end Sucursal_Abierta_Ahora from sysmergesubscriptions  s left outer join sysmergepublications on sysmergepublications.pubid=s.pubid left outer join  Config_Alertas_Sync config on s.subscriber_server= config.subscriber_server and s.db_name=config.db_name " +
                        StringUtils.FormatString(@"where subscriber_type=2 and last_sync_Date > getdate() - {0}"
                        , DiasFiltroNoSync)
                        ;

                    // The label column is 'Abierta Ahora' only when dbo.Get_Sucursal_Abierta_AHORA
                    // returns 1. Any other result, including NULL, gives 'Cerrada Ahora'.
                    return context.ExecuteQuery(query);
                }
            }
            catch (Exception eBase)
            {
                throw BLExceptionHandler.HandleException(eBase);
            }
        }

        #region SincroControl

        // Se obtiene el estado actual del Sincro control
        public Dictionary<string, string> GetCurrentSincroControlStatus()
        {
            // Builds a branch-name to validation-status map from the branch property
            // PROPIEDAD_SUCURSAL_VALIDATION. Dictionary.Add throws on a repeated branch name. A
            // DBNull Valor becomes null through "as string", and Contains then throws.
            Dictionary<string, string> states = new Dictionary<string, string>();

            try
            {
                using (var context = CreateNewContext())
                {
                    string QUERY = "SELECT Nombre,Valor FROM Propiedades_Sucursal INNER JOIN Sucursal ON Propiedades_Sucursal.ID_Sucursal = Sucursal.ID_Sucursal WHERE Clave = 'PROPIEDAD_SUCURSAL_VALIDATION'";
                    DataTable result = context.ExecuteQuery(QUERY);
                    foreach (DataRow row in result.Rows)
                    {
                        string status = row["Valor"] as string;
                        // Any value containing "REQUEST", which is what SendSincroControlRequest
                        // writes, is shown as "Validación Solicitada". Other values pass through
                        // unchanged.
                        if (status.Contains("REQUEST"))
                        {
                            status = "Validación Solicitada";
                        }
                        states.Add(row["Nombre"] as string, status);
                    }
                    return states;
                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }

        // Se obtiene el espacio disponible en disco de cada sucursal
        public Dictionary<string, string> GetCurrentSpaceData()
        {
            // Maps each branch name to its stored PROPIEDAD_SUCURSAL_ESPACIO text, passed through
            // unchanged. A repeated branch name makes Add throw, and the handler receives that
            // exception.
            Dictionary<string, string> spaceStates = new Dictionary<string, string>();

            try
            {
                using (var context = CreateNewContext())
                {
                    string QUERY = "SELECT Nombre,Valor FROM Propiedades_Sucursal INNER JOIN Sucursal ON Propiedades_Sucursal.ID_Sucursal = Sucursal.ID_Sucursal WHERE Clave = 'PROPIEDAD_SUCURSAL_ESPACIO'";
                    DataTable result = context.ExecuteQuery(QUERY);
                    foreach (DataRow row in result.Rows)
                    {
                        string space = row["Valor"] as string;
                        spaceStates.Add(row["Nombre"] as string, space);
                    }
                    return spaceStates;
                }
            }
            catch (Exception ex)
            {
                throw BLExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Sets the branch's PROPIEDAD_SUCURSAL_VALIDATION to 'REQUEST' and returns the same label
        /// GetCurrentSincroControlStatus then shows. Unlike the other methods, it catches every
        /// exception and returns "ERROR" instead of rethrowing.
        /// </summary>
        public string SendSincroControlRequest(string elem)
        {
            long ID_sucursal;
            string accion;
            SqlCommand command;
            try
            {
                using (var context = CreateNewContext())
                {
                    // If no branch has this name, FirstOrDefault yields null and reading
                    // IDSucursal throws. The catch turns that into "ERROR".
                    ID_sucursal = context.EmptySucursalSet.Where(x => x.Nombre.Equals(elem)).FirstOrDefault().IDSucursal;
                    // A single batch either updates the existing property row or inserts a new one
                    // with a NULL POS and EDITABLE_USUARIO 0. This means a branch never ends up
                    // with two rows for this key from this method.
                    accion = @"IF EXISTS(select * from Propiedades_sucursal where ID_SUCURSAL=@id_sucursal and CLAVE = 'PROPIEDAD_SUCURSAL_VALIDATION')" +
                        "update Propiedades_sucursal set Valor = 'REQUEST' where ID_SUCURSAL=@id_sucursal and CLAVE = 'PROPIEDAD_SUCURSAL_VALIDATION'" +
                        "ELSE " +
                        "insert into Propiedades_sucursal (ID_SUCURSAL,ID_POS,Clave,Valor,EDITABLE_USUARIO) values (@id_sucursal,NULL,'PROPIEDAD_SUCURSAL_VALIDATION','REQUEST',0)";
                    using (var connection = context.GetSqlConnection())
                    {
                        command = connection.CreateCommand();
                        // The connection comes from the context and is opened explicitly before
                        // the command runs. The using block disposes it on return.
                        connection.Open();
                        command.CommandText = accion;
                        command.Parameters.AddWithValue("@id_sucursal", ID_sucursal);
                        command.ExecuteNonQuery();

                        return "Validación Solicitada";
                    }

                }
            }
            catch (Exception)
            {
                return "ERROR";
            }
        }
        #endregion
    }
}
