#!/usr/bin/env bash
# Starts the Oracle stand-in's database: PostgreSQL 15 with orafce on localhost:5432, a fresh role and
# database "directpayout" (password "directpayout"), oracle-compat.sql and db/schema.sql loaded.
# Installs PostgreSQL and orafce with apt-get where they are missing. Run as root.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
root="$(cd "$here/../.." && pwd)"

if [ ! -x /usr/lib/postgresql/15/bin/postgres ] || [ ! -f /usr/share/postgresql/15/extension/orafce.control ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql-15 postgresql-15-orafce >/dev/null
fi
if ! pg_lsclusters -h | grep -q '^15 *main '; then
    pg_createcluster 15 main >/dev/null
fi
if ! pg_lsclusters -h | grep -q '^15 *main .*online'; then
    pg_ctlcluster 15 main start
fi

runuser -u postgres -- psql -q -v ON_ERROR_STOP=1 <<'SQL'
SET client_min_messages TO warning;
DROP DATABASE IF EXISTS directpayout WITH (FORCE);
DROP ROLE IF EXISTS directpayout;
CREATE ROLE directpayout LOGIN PASSWORD 'directpayout';
CREATE DATABASE directpayout OWNER directpayout;
\c directpayout
CREATE EXTENSION orafce;
ALTER DATABASE directpayout SET search_path = public, oracle, pg_catalog;
SQL

for file in "$here/oracle-compat.sql" "$root/db/schema.sql"; do
    PGPASSWORD=directpayout psql -q -h localhost -U directpayout -d directpayout -v ON_ERROR_STOP=1 -f "$file"
done
echo "directpayout database ready on localhost:5432"
