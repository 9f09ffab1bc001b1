using MileLio.Entities;

namespace MileLio.Common.BL
{
    /// <summary>
    /// The base of the facades. The caller sets the connection and who calls before calling a job.
    /// </summary>
    public class CommonFacade
    {
        public string ConnectionString { get; set; }
        public string CallerUser { get; set; }
        public long Empresa { get; set; }
        public long Sucursal { get; set; }

        protected MileLioContext CreateNewContext()
        {
            return new MileLioContext(ConnectionString);
        }
    }
}
