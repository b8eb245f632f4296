-- Stand-in for SAP HANA's built-in objects that the program's hand-written HANA SQL reads, on PostgreSQL:
-- the DUMMY table, the SYS catalog views (TABLE_COLUMNS, TABLES, SCHEMAS), the HANA functions it calls,
-- and the SHEETBEAS schema's KPI and resource tables (read by CockpitService). HANA folds unquoted names to
-- upper case and PostgreSQL to lower case, so objects named unquoted in that SQL are made in lower case here,
-- and those that EF quotes ("SYS"."TABLE_COLUMNS") in upper case. Run once per database; safe to re-run.

CREATE TABLE IF NOT EXISTS public.dummy (dummy varchar(1) NOT NULL);
INSERT INTO public.dummy SELECT 'X' WHERE NOT EXISTS (SELECT 1 FROM public.dummy);

CREATE SCHEMA IF NOT EXISTS "SYS";
CREATE SCHEMA IF NOT EXISTS sys;

CREATE OR REPLACE VIEW "SYS"."TABLE_COLUMNS" AS
SELECT c.table_schema::varchar(256) AS "SCHEMA_NAME",
       c.table_name::varchar(256) AS "TABLE_NAME",
       c.column_name::varchar(256) AS "COLUMN_NAME",
       c.ordinal_position::integer AS "POSITION",
       (CASE c.data_type
            WHEN 'character varying' THEN 'NVARCHAR'
            WHEN 'character' THEN 'NCHAR'
            WHEN 'text' THEN 'NCLOB'
            WHEN 'numeric' THEN 'DECIMAL'
            WHEN 'timestamp without time zone' THEN 'TIMESTAMP'
            WHEN 'timestamp with time zone' THEN 'TIMESTAMP'
            WHEN 'double precision' THEN 'DOUBLE'
            WHEN 'bytea' THEN 'BLOB'
            ELSE upper(c.data_type)
        END)::varchar(16) AS "DATA_TYPE_NAME",
       COALESCE(c.character_maximum_length, c.numeric_precision)::integer AS "LENGTH",
       c.numeric_scale::integer AS "SCALE",
       (CASE WHEN c.is_nullable = 'YES' THEN 'TRUE' ELSE 'FALSE' END)::varchar(5) AS "IS_NULLABLE",
       c.column_default::varchar(5000) AS "DEFAULT_VALUE"
FROM information_schema.columns c;

CREATE OR REPLACE VIEW sys.table_columns AS
SELECT "SCHEMA_NAME" AS schema_name, "TABLE_NAME" AS table_name, "COLUMN_NAME" AS column_name, "POSITION" AS position,
       "DATA_TYPE_NAME" AS data_type_name, "LENGTH" AS length, "SCALE" AS scale, "IS_NULLABLE" AS is_nullable,
       "DEFAULT_VALUE" AS default_value
FROM "SYS"."TABLE_COLUMNS";

CREATE OR REPLACE VIEW "SYS"."TABLES" AS
SELECT table_schema::varchar(256) AS "SCHEMA_NAME", table_name::varchar(256) AS "TABLE_NAME"
FROM information_schema.tables WHERE table_type = 'BASE TABLE';

CREATE OR REPLACE VIEW sys.tables AS
SELECT "SCHEMA_NAME" AS schema_name, "TABLE_NAME" AS table_name FROM "SYS"."TABLES";

CREATE OR REPLACE VIEW "SYS"."SCHEMAS" AS
SELECT nspname::varchar(256) AS "SCHEMA_NAME" FROM pg_namespace;

CREATE OR REPLACE VIEW sys.schemas AS
SELECT "SCHEMA_NAME" AS schema_name FROM "SYS"."SCHEMAS";

-- HANA functions, as PostgreSQL functions of the same name.
CREATE OR REPLACE FUNCTION public.ifnull(a anycompatible, b anycompatible) RETURNS anycompatible
    LANGUAGE sql IMMUTABLE AS 'SELECT COALESCE(a, b)';
CREATE OR REPLACE FUNCTION public.locate(haystack text, needle text) RETURNS integer
    LANGUAGE sql IMMUTABLE AS 'SELECT position(needle IN haystack)';
CREATE OR REPLACE FUNCTION public.add_days(d timestamp, n integer) RETURNS timestamp
    LANGUAGE sql IMMUTABLE AS 'SELECT d + make_interval(days => n)';
CREATE OR REPLACE FUNCTION public.add_seconds(d timestamp, n double precision) RETURNS timestamp
    LANGUAGE sql IMMUTABLE AS 'SELECT d + make_interval(secs => n)';
CREATE OR REPLACE FUNCTION public.days_between(a timestamp, b timestamp) RETURNS integer
    LANGUAGE sql IMMUTABLE AS 'SELECT (b::date - a::date)';
CREATE OR REPLACE FUNCTION public.seconds_between(a timestamp, b timestamp) RETURNS bigint
    LANGUAGE sql IMMUTABLE AS 'SELECT floor(extract(epoch FROM b - a))::bigint';
CREATE OR REPLACE FUNCTION public.to_nvarchar(v anyelement) RETURNS text
    LANGUAGE sql IMMUTABLE AS 'SELECT v::text';
CREATE OR REPLACE FUNCTION public.to_varchar(v anyelement) RETURNS text
    LANGUAGE sql IMMUTABLE AS 'SELECT v::text';
CREATE OR REPLACE FUNCTION public.to_nvarchar(v text) RETURNS text
    LANGUAGE sql IMMUTABLE AS 'SELECT v';
CREATE OR REPLACE FUNCTION public.to_int(v anyelement) RETURNS integer
    LANGUAGE sql IMMUTABLE AS 'SELECT v::integer';
CREATE OR REPLACE FUNCTION public.current_utctimestamp() RETURNS timestamp
    LANGUAGE sql STABLE AS 'SELECT (now() AT TIME ZONE ''UTC'')';

-- SHEETBEAS: the KPI sheets and the resource list, each under the names CockpitService reads.
CREATE SCHEMA IF NOT EXISTS sheetbeas;
CREATE TABLE IF NOT EXISTS sheetbeas.kpi_masterkpi (
    n_id integer PRIMARY KEY,
    n_usagecount integer,
    n_recorddate timestamp NOT NULL,
    n_isdeleted integer NOT NULL DEFAULT 0,
    n_deleteddate timestamp,
    n_recvariablepartpercentage decimal(19, 6),
    n_basesalary decimal(19, 6),
    nbestremark varchar(254)
);
CREATE TABLE IF NOT EXISTS sheetbeas.kpi_kpiheader (
    n_id integer PRIMARY KEY,
    n_targetdate timestamp,
    n_isdeleted integer NOT NULL DEFAULT 0
);
CREATE TABLE IF NOT EXISTS sheetbeas.kpi_kpilines (
    n_id integer PRIMARY KEY,
    n_kpiheaderid integer REFERENCES sheetbeas.kpi_kpiheader (n_id),
    n_empid integer,
    n_kpiid integer,
    nbestremark varchar(254)
);
CREATE TABLE IF NOT EXISTS sheetbeas.cr_resources (
    whscode varchar(8) NOT NULL,
    category varchar(50) NOT NULL,
    name varchar(100) NOT NULL,
    PRIMARY KEY (whscode, category, name)
);
