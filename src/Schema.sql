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
CREATE TABLE Config_Alertas_Sync (
    subscriber_server varchar(128) NOT NULL,
    db_name varchar(128) NOT NULL,
    Horario_Completo_Apertura time NULL,
    Horario_Completo_Cierre time NULL,
    Horario_Parcial_Apertura time NULL,
    Horario_Parcial_Cierre time NULL,
    Tipo_Horario_Domingo int NOT NULL,
    Tipo_Horario_Lunes int NOT NULL,
    Tipo_Horario_Martes int NOT NULL,
    Tipo_Horario_Miercoles int NOT NULL,
    Tipo_Horario_Jueves int NOT NULL,
    Tipo_Horario_Viernes int NOT NULL,
    Tipo_Horario_Sabado int NOT NULL,
    Tiempo_Sin_Sincronizar_Envio_Alerta int NULL,
    Ultimo_Aviso datetime NULL,
    CONSTRAINT PK_Config_Alertas_Sync PRIMARY KEY (subscriber_server, db_name)
)
GO
-- 1 when the branch is open now: today's schedule type is 1 (full schedule) or 2 (partial
-- schedule), and the current time lies from that schedule's opening up to its closing. Type 0 is
-- closed all day.
CREATE FUNCTION dbo.Get_Sucursal_Abierta_AHORA(@Horario_Completo_Apertura time, @Horario_Completo_Cierre time, @Horario_Parcial_Apertura time, @Horario_Parcial_Cierre time, @Tipo_Horario_Domingo int, @Tipo_Horario_Lunes int, @Tipo_Horario_Martes int, @Tipo_Horario_Miercoles int, @Tipo_Horario_Jueves int, @Tipo_Horario_Viernes int, @Tipo_Horario_Sabado int)
RETURNS int
AS
BEGIN
    RETURN CASE CASE (DATEPART(weekday, GETDATE()) + @@DATEFIRST) % 7
            WHEN 1 THEN @Tipo_Horario_Domingo
            WHEN 2 THEN @Tipo_Horario_Lunes
            WHEN 3 THEN @Tipo_Horario_Martes
            WHEN 4 THEN @Tipo_Horario_Miercoles
            WHEN 5 THEN @Tipo_Horario_Jueves
            WHEN 6 THEN @Tipo_Horario_Viernes
            WHEN 0 THEN @Tipo_Horario_Sabado END
        WHEN 1 THEN CASE WHEN CAST(GETDATE() AS time) BETWEEN @Horario_Completo_Apertura AND @Horario_Completo_Cierre THEN 1 ELSE 0 END
        WHEN 2 THEN CASE WHEN CAST(GETDATE() AS time) BETWEEN @Horario_Parcial_Apertura AND @Horario_Parcial_Cierre THEN 1 ELSE 0 END
        ELSE 0 END
END
GO
