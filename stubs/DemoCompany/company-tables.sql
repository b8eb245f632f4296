-- SAP Business One's own columns and tables that the program's hand-written SQL reads and its EF model does not
-- map (the sign-in's user and display settings): made in the company's schema (the connection's search path) when
-- missing, with B1's types. Safe to re-run.
ALTER TABLE "OADM" ADD COLUMN IF NOT EXISTS "CompnyName" varchar(100);
ALTER TABLE "OADM" ADD COLUMN IF NOT EXISTS "SysCurrncy" varchar(3);
ALTER TABLE "OADM" ADD COLUMN IF NOT EXISTS "DateFormat" smallint;
ALTER TABLE "OADM" ADD COLUMN IF NOT EXISTS "TimeFormat" smallint;
ALTER TABLE "OADM" ADD COLUMN IF NOT EXISTS "PriceDec" smallint;
ALTER TABLE "OADM" ADD COLUMN IF NOT EXISTS "RateDec" smallint;
ALTER TABLE "OADM" ADD COLUMN IF NOT EXISTS "PercentDec" smallint;
ALTER TABLE "OADM" ADD COLUMN IF NOT EXISTS "QtyDec" smallint;
ALTER TABLE "OADM" ADD COLUMN IF NOT EXISTS "MeasureDec" smallint;
ALTER TABLE "OADM" ADD COLUMN IF NOT EXISTS "QueryDec" smallint;
ALTER TABLE "OADM" ADD COLUMN IF NOT EXISTS "DateSep" varchar(1);
ALTER TABLE "OADM" ADD COLUMN IF NOT EXISTS "DecSep" varchar(1);
ALTER TABLE "OADM" ADD COLUMN IF NOT EXISTS "ThousSep" varchar(1);
ALTER TABLE "OADM" ADD COLUMN IF NOT EXISTS "CurOnRight" varchar(1);
ALTER TABLE "OADM" ADD COLUMN IF NOT EXISTS "PriceSys" varchar(1);
ALTER TABLE "OADM" ADD COLUMN IF NOT EXISTS "DirectRate" varchar(1);
ALTER TABLE "OHEM" ADD COLUMN IF NOT EXISTS "userId" integer;
ALTER TABLE "OHEM" ADD COLUMN IF NOT EXISTS "picture" varchar(200);
CREATE TABLE IF NOT EXISTS "OADP" ("BitmapPath" varchar(254));
ALTER TABLE "OADP" ADD COLUMN IF NOT EXISTS "AttachPath" varchar(254);
INSERT INTO "OADP" ("BitmapPath") SELECT NULL WHERE NOT EXISTS (SELECT 1 FROM "OADP");
-- The item's stock per warehouse location that the reservations' hand-written SQL reads unquoted (FROM ITW1),
-- hence in lower case here.
CREATE TABLE IF NOT EXISTS itw1 ("ItemCode" varchar(50) NOT NULL, "WhsCode" varchar(8) NOT NULL, "AbsEntry" integer NOT NULL, "OnHandQty" numeric(19,6));
-- What the precalculation engine's SQL (Others/Precalculation/Engine) reads besides the model: item UDFs (HANA's
-- U_beas_ names), price per unit (ITM9), agreement lines' units and periods (OAT1, OAT2, OOAT), special prices per
-- unit (SPP2) and inventory layers (IVL1).
ALTER TABLE "OITM" ADD COLUMN IF NOT EXISTS "U_beas_text_d" varchar(254);
ALTER TABLE "OITM" ADD COLUMN IF NOT EXISTS "U_beas_text_eng" varchar(254);
ALTER TABLE "OITM" ADD COLUMN IF NOT EXISTS "U_beas_verfb" varchar(254);
ALTER TABLE "OAT1" ADD COLUMN IF NOT EXISTS "UomCode" varchar(20);
ALTER TABLE "OAT1" ADD COLUMN IF NOT EXISTS "UomEntry" integer;
ALTER TABLE "OOAT" ADD COLUMN IF NOT EXISTS "StartDate" timestamp;
ALTER TABLE "SPP2" ADD COLUMN IF NOT EXISTS "UomEntry" integer;
CREATE TABLE IF NOT EXISTS "ITM9" ("ItemCode" varchar(50), "PriceList" smallint, "UomEntry" integer, "Price" numeric(19,6), "Currency" varchar(3));
CREATE TABLE IF NOT EXISTS "OAT2" ("AgrNo" integer, "AgrLnNum" integer, "FromDate" timestamp, "ToDate" timestamp);
CREATE TABLE IF NOT EXISTS "IVL1" ("TransSeq" integer, "LayerID" integer, "CalcPrice" numeric(19,6), "LayerInQty" numeric(19,6), "LayerOutQ" numeric(19,6));
ALTER TABLE "OADM" ADD COLUMN IF NOT EXISTS "DirectRate" varchar(1);
ALTER TABLE "OCRY" ADD COLUMN IF NOT EXISTS "IsEC" varchar(1);
ALTER TABLE "OINM" ADD COLUMN IF NOT EXISTS "ItemCode" varchar(50);
ALTER TABLE "OINM" ADD COLUMN IF NOT EXISTS "Warehouse" varchar(8);
ALTER TABLE "OINM" ADD COLUMN IF NOT EXISTS "OpenQty" numeric(19,6);
ALTER TABLE "OINM" ADD COLUMN IF NOT EXISTS "OpenValue" numeric(19,6);
ALTER TABLE "OIVL" ADD COLUMN IF NOT EXISTS "Price" numeric(19,6);
-- The precalculation header's schema detail (its cost schema lines as text) that the positions service and the
-- engine's store read and write by hand-written SQL.
ALTER TABLE "BEAS_PK_HAUPT" ADD COLUMN IF NOT EXISTS "SCHEMADETAIL" text;
-- The journal entries (OJDT, JDT1) that the post-calculation's journal lines (Others/PostCalculation/Engine/
-- GalsalorLookups) read by hand-written SQL, with the work-order UDFs under HANA's U_beas_ names. TransType is B1's
-- nvarchar, which HANA compares with that SQL's numbers; PostgreSQL would not, hence integer here.
CREATE TABLE IF NOT EXISTS "OJDT" ("TransId" integer NOT NULL PRIMARY KEY, "TransType" integer, "CreatedBy" integer, "U_beas_belnrid" integer, "U_beas_belposid" integer);
CREATE TABLE IF NOT EXISTS "JDT1" ("TransId" integer NOT NULL, "Line_ID" integer NOT NULL, "Account" varchar(15), "Debit" numeric(19,6), "Credit" numeric(19,6), "Ref2" varchar(100), "U_beas_reference" varchar(254), "U_beas_receipttyp" varchar(1), "U_beas_timereceipt" integer, PRIMARY KEY ("TransId", "Line_ID"));
