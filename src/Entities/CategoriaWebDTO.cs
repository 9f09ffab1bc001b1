/*
 * Holds the two row shapes that the web-category imports receive: one keyed by a product's
 * internal code and one by a SKU's barcode, each followed by a web name, ten category values, an
 * enabled flag, priorities, safety stock, a display name and an e-commerce code.
 */
namespace MileLio.Entities
{
    /// <summary>
    /// One web-shop category row of a product, as the import receives it. A null field keeps the
    /// stored value.
    /// </summary>
    public class CategoriaWebProductoDTO
    {
        /// <summary>
        /// The tests expect a code with no matching Producto.CodigoInterno to make the whole import
        /// fail, naming the code in the message.
        /// </summary>
        public string CODIGO_INTERNO { get; set; }
        /// <summary>
        /// The tests expect a null WEB to be stored as, and matched against, the empty web.
        /// </summary>
        public string WEB { get; set; }
        /// <summary>
        /// The tests expect null to keep the stored value and "" to overwrite it with an empty
        /// string.
        /// </summary>
        public string VAL_CAT_1 { get; set; }
        public string VAL_CAT_2 { get; set; }
        public string VAL_CAT_3 { get; set; }
        public string VAL_CAT_4 { get; set; }
        public string VAL_CAT_5 { get; set; }
        public string VAL_CAT_6 { get; set; }
        public string VAL_CAT_7 { get; set; }
        public string VAL_CAT_8 { get; set; }
        public string VAL_CAT_9 { get; set; }
        public string VAL_CAT_10 { get; set; }
        /// <summary>
        /// The tests expect a null value on a new row to become true, and null priorities and stock
        /// to become 0.
        /// </summary>
        public bool? HABILITADO { get; set; }
        public int? PRIORIDAD_HOME { get; set; }
        public int? PRIORIDAD_CATEGORIA { get; set; }
        public int? STOCK_SEGURIDAD { get; set; }
        public string NOMBRE_PRODUCTO { get; set; }
        public string CODEECOMMERCE { get; set; }
    }

    /// <summary>
    /// One web-shop category row of a SKU, found by its barcode.
    /// </summary>
    public class CategoriaWebSKUDTO
    {
        /// <summary>
        /// The barcode is matched against ALL_SKU_INFO.Codigo_Barras to find the Id_SKU that the
        /// row is stored under.
        /// </summary>
        public string CODIGO_BARRAS { get; set; }
        public string WEB { get; set; }
        public string VAL_CAT_1 { get; set; }
        public string VAL_CAT_2 { get; set; }
        public string VAL_CAT_3 { get; set; }
        public string VAL_CAT_4 { get; set; }
        public string VAL_CAT_5 { get; set; }
        public string VAL_CAT_6 { get; set; }
        public string VAL_CAT_7 { get; set; }
        public string VAL_CAT_8 { get; set; }
        public string VAL_CAT_9 { get; set; }
        public string VAL_CAT_10 { get; set; }
        public bool? HABILITADO { get; set; }
        public int? PRIORIDAD_SKU_1 { get; set; }
        public int? PRIORIDAD_SKU_2 { get; set; }
        public int? STOCK_SEGURIDAD { get; set; }
        public string NOMBRE_SKU { get; set; }
        public string CODEECOMMERCE_VARIANTE { get; set; }
    }
}
