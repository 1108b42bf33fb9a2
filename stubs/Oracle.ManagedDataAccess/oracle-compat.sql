-- Part of the Oracle stand-in: what Oracle accepts and PostgreSQL with orafce does not, added only where
-- a job needs it. Loaded by start-db.sh before db/schema.sql; the database's search_path is
-- public, oracle, pg_catalog, so what is defined here comes first.

-- SYS.DUAL (ExportDirectpayout reads SYSDATE from it).
CREATE SCHEMA sys;
CREATE VIEW sys.dual AS SELECT * FROM oracle.dual;
