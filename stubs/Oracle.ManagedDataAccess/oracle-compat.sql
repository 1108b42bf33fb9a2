-- Part of the Oracle stand-in: what Oracle accepts and PostgreSQL with orafce does not, added only where
-- a job needs it. Loaded by start-db.sh before db/schema.sql; the database's search_path is
-- public, oracle, pg_catalog, so what is defined here comes first.

-- SYS.DUAL (ExportDirectpayout reads SYSDATE from it).
CREATE SCHEMA sys;
CREATE VIEW sys.dual AS SELECT * FROM oracle.dual;

-- TO_DATE: Oracle's MM element also takes a month name, as in TO_DATE('11-Dec-2026','DD-MM-YYYY')
-- (ExportDirectNewpayout's export log).
CREATE FUNCTION public.to_date(text, text) RETURNS oracle.date LANGUAGE sql IMMUTABLE AS
$$ SELECT oracle.to_date($1, CASE WHEN $1 ~ '[A-Za-z]' AND $2 ~* 'MM' AND $2 !~* 'MON' THEN regexp_replace($2, 'MM', 'MON', 'i') ELSE $2 END) $$;

-- Text compared with a number: Oracle converts the text to a number, and '' is NULL there
-- (Autobenformula's (case … then '1' … else '' end)=1).
CREATE FUNCTION public.oracle_text_eq_number(text, numeric) RETURNS boolean LANGUAGE sql IMMUTABLE AS
$$ SELECT nullif($1, '')::numeric = $2 $$;
CREATE OPERATOR public.= (LEFTARG = text, RIGHTARG = numeric, FUNCTION = public.oracle_text_eq_number);

-- NVL of two text literals, as in Nvl('helpdesk@broker.example','') (CuspaSmsemail): orafce's NVL cannot choose a type.
CREATE FUNCTION public.nvl(text, text) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT coalesce($1, $2) $$;
