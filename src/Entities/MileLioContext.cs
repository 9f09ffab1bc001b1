/*
 * Gives the facade's managers two ways into the database. The entity-set properties and
 * ExecuteQuery each open a short-lived connection and load a whole result into memory.
 * ExecuteCommand keeps a single connection and transaction, opened lazily, for all of a job's
 * writes. A job that writes must call SaveChanges before Dispose, or its writes are lost.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using MileLio.Entities.Promos;

namespace MileLio.Entities
{
    /// <summary>
    /// The data context of one job. Reads go through a connection of their own; the commands of a
    /// manager share one transaction, opened on the first of them, that SaveChanges commits and
    /// Dispose otherwise rolls back.
    /// </summary>
    public class MileLioContext : IDisposable
    {
        private readonly string connectionString;
        /// <summary>
        /// This connection is null until the first ExecuteCommand and is used only for commands,
        /// never for the reads.
        /// </summary>
        private SqlConnection conexion;
        /// <summary>
        /// Set on the first command and cleared by SaveChanges; while it is non-null, every command
        /// joins it.
        /// </summary>
        private DbTransaction transaccion;

        public MileLioContext(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public IEnumerable<Producto> EmptyProductoSet
        {
            // Each get runs a new full-table query and returns a new list, so a caller that
            // enumerates more than once should keep the result; CodigoInterno must be non-NULL for
            // the string cast to succeed.
            get { return Leer("SELECT ID_Producto, CodigoInterno FROM Producto", r => new Producto { IDProducto = Convert.ToInt64(r["ID_Producto"]), CodigoInterno = (string)r["CodigoInterno"] }); }
        }

        public IEnumerable<ALL_SKU_INFO> EmptyALL_SKU_INFO
        {
            get { return Leer("SELECT ID_SKU, Codigo_Barras FROM ALL_SKU_INFO", r => new ALL_SKU_INFO { ID_SKU = Convert.ToInt64(r["ID_SKU"]), Codigo_Barras = (string)r["Codigo_Barras"] }); }
        }

        public IEnumerable<Promocion> EmptyPromocionSet
        {
            get { return Leer("SELECT Nombre, TextoCondicion, TextoCADA, TextoAccion FROM Promocion", r => new Promocion { Nombre = (string)r["Nombre"], TextoCondicion = (string)r["TextoCondicion"], TextoCADA = (string)r["TextoCADA"], TextoAccion = (string)r["TextoAccion"] }); }
        }

        public IEnumerable<Sucursal> EmptySucursalSet
        {
            get { return Leer("SELECT ID_Sucursal, Nombre FROM Sucursal", r => new Sucursal { IDSucursal = Convert.ToInt64(r["ID_Sucursal"]), Nombre = (string)r["Nombre"] }); }
        }

        public SqlConnection GetSqlConnection()
        {
            return new SqlConnection(connectionString);
        }

        public DataTable ExecuteQuery(string sql)
        {
            var tabla = new DataTable();
            // The connection is handed to the adapter closed, so Fill opens it and closes it
            // again; the using statement then disposes it.
            using (var connection = GetSqlConnection())
            using (var adapter = new SqlDataAdapter(sql, connection))
            {
                adapter.Fill(tabla);
            }
            return tabla;
        }

        /// <summary>
        /// Runs a manager's command in the context's transaction and returns the rows it touched.
        /// </summary>
        public int ExecuteCommand(string sql, params SqlParameter[] parametros)
        {
            // The connection is opened only for the first command, and the transaction is started
            // only when none is pending, so later commands of the same context share both.
            if (conexion == null)
            {
                conexion = GetSqlConnection();
                conexion.Open();
            }
            if (transaccion == null)
                transaccion = conexion.BeginTransaction();
            using (DbCommand command = conexion.CreateCommand())
            {
                // The transaction has to be set on each command because the connection does not
                // assign it by itself.
                command.Transaction = transaccion;
                command.CommandText = sql;
                command.Parameters.AddRange(parametros);
                return command.ExecuteNonQuery();
            }
        }

        public void SaveChanges()
        {
            // A context that ran no command, or has already committed, has nothing to commit.
            if (transaccion == null)
                return;
            transaccion.Commit();
            // Clearing the field lets a later ExecuteCommand begin a new transaction on the
            // connection that is still open.
            transaccion = null;
        }

        public void Dispose()
        {
            // Disposing a transaction that was never committed rolls it back; after SaveChanges
            // the field is null, so only the connection is disposed.
            if (transaccion != null)
                transaccion.Dispose();
            if (conexion != null)
                conexion.Dispose();
        }

        private List<T> Leer<T>(string sql, Func<DataRow, T> entidad)
        {
            // ToList reads every row before returning, so the temporary DataTable is not kept
            // alive by the result.
            return ExecuteQuery(sql).AsEnumerable().Select(entidad).ToList();
        }
    }
}
