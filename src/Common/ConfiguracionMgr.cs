using System.Data.SqlClient;
using MileLio.Entities;

namespace MileLio.Common.BL.Configuracion
{
    public class ConfiguracionMgr
    {
        private readonly MileLioContext context;

        public ConfiguracionMgr(MileLioContext context, string callerUser, long empresa, long sucursal)
        {
            this.context = context;
        }

        /// <summary>
        /// Deletes the card reconciliation entries imported from the file at path, in the context's
        /// transaction, and returns how many there were.
        /// </summary>
        public int EliminarArchivoConciliacion(string path)
        {
            return context.ExecuteCommand("DELETE FROM Conciliacion_Tarjetas WHERE Archivo = @archivo", new SqlParameter("@archivo", path));
        }
    }
}
