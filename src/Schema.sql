-- Tables and functions that ServerFacade uses. T-SQL, one batch between GO lines.
CREATE TABLE Producto (
    ID_Producto bigint NOT NULL PRIMARY KEY,
    CodigoInterno varchar(50) NOT NULL
)
GO
CREATE TABLE ALL_SKU_INFO (
    ID_SKU bigint NOT NULL PRIMARY KEY,
    Codigo_Barras varchar(50) NOT NULL
)
GO
CREATE TABLE Sucursal (
    ID_Sucursal bigint NOT NULL PRIMARY KEY,
    Nombre varchar(100) NOT NULL
)
GO
CREATE TABLE Promocion (
    Nombre varchar(100) NOT NULL,
    TextoCondicion varchar(4000) NOT NULL,
    TextoCADA varchar(4000) NOT NULL,
    TextoAccion varchar(4000) NOT NULL
)
GO
CREATE TABLE Propiedades_Sucursal (
    ID_SUCURSAL bigint NOT NULL,
    ID_POS bigint NULL,
    Clave varchar(100) NOT NULL,
    Valor varchar(1000) NULL,
    EDITABLE_USUARIO bit NOT NULL
)
GO
CREATE TABLE CATEGORIAS_WEB (
    Id_Producto bigint NOT NULL,
    WEB varchar(50) NOT NULL,
    VAL_CAT_1 varchar(255) NULL,
    VAL_CAT_2 varchar(255) NULL,
    VAL_CAT_3 varchar(255) NULL,
    VAL_CAT_4 varchar(255) NULL,
    VAL_CAT_5 varchar(255) NULL,
    VAL_CAT_6 varchar(255) NULL,
    VAL_CAT_7 varchar(255) NULL,
    VAL_CAT_8 varchar(255) NULL,
    VAL_CAT_9 varchar(255) NULL,
    VAL_CAT_10 varchar(255) NULL,
    HABILITADO bit NOT NULL,
    PRIORIDAD_HOME int NOT NULL,
    PRIORIDAD_CATEGORIA int NOT NULL,
    Stock_Seguridad int NOT NULL,
    NOMBRE_PRODUCTO varchar(255) NULL,
    CodeECommerce varchar(100) NULL,
    CONSTRAINT PK_CATEGORIAS_WEB PRIMARY KEY (Id_Producto, WEB)
)
GO
CREATE TABLE CATEGORIAS_WEB_SKU (
    Id_SKU bigint NOT NULL,
    WEB varchar(50) NOT NULL,
    VAL_CAT_1 varchar(255) NULL,
    VAL_CAT_2 varchar(255) NULL,
    VAL_CAT_3 varchar(255) NULL,
    VAL_CAT_4 varchar(255) NULL,
    VAL_CAT_5 varchar(255) NULL,
    VAL_CAT_6 varchar(255) NULL,
    VAL_CAT_7 varchar(255) NULL,
    VAL_CAT_8 varchar(255) NULL,
    VAL_CAT_9 varchar(255) NULL,
    VAL_CAT_10 varchar(255) NULL,
    HABILITADO bit NOT NULL,
    PRIORIDAD_SKU_1 int NOT NULL,
    PRIORIDAD_SKU_2 int NOT NULL,
    Stock_Seguridad int NOT NULL,
    NOMBRE_SKU varchar(255) NULL,
    CodeECommerce_Variante varchar(100) NULL,
    CONSTRAINT PK_CATEGORIAS_WEB_SKU PRIMARY KEY (Id_SKU, WEB)
)
GO
CREATE TABLE Conciliacion_Tarjetas (
    ID_Conciliacion bigint NOT NULL PRIMARY KEY,
    Archivo varchar(260) NOT NULL
)
GO
