/*
 * Plain row shapes that MileLioContext fills from the Producto, ALL_SKU_INFO, Sucursal and
 * Promocion tables, with one property for each selected column.
 */
namespace MileLio.Entities
{
    public class Producto
    {
        public long IDProducto { get; set; }
        public string CodigoInterno { get; set; }
    }

    public class ALL_SKU_INFO
    {
        public long ID_SKU { get; set; }
        public string Codigo_Barras { get; set; }
    }

    public class Sucursal
    {
        public long IDSucursal { get; set; }
        public string Nombre { get; set; }
    }
}

namespace MileLio.Entities.Promos
{
    public class Promocion
    {
        public string Nombre { get; set; }
        public string TextoCondicion { get; set; }
        public string TextoCADA { get; set; }
        public string TextoAccion { get; set; }
    }
}
