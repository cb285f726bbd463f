#!/usr/bin/env bash
# Installs PostgreSQL (Debian's package) when it is missing, starts it on localhost, creates the isor
# role and database, and applies src/schema.sql and stubs/schema.sql. Safe to run twice. Run as root.
set -euo pipefail
cd "$(dirname "$0")"

if ! command -v pg_ctlcluster >/dev/null 2>&1; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql
fi

version=$(ls /usr/lib/postgresql | sort -V | tail -n 1)
if ! pg_lsclusters -h | grep -q "^$version main "; then
    pg_createcluster "$version" main
fi
pg_ctlcluster "$version" main status >/dev/null 2>&1 || pg_ctlcluster "$version" main start

as_postgres() { runuser -u postgres -- psql -v ON_ERROR_STOP=1 -tAc "$1"; }
[ "$(as_postgres "SELECT 1 FROM pg_roles WHERE rolname = 'isor'")" = 1 ] || as_postgres "CREATE ROLE isor LOGIN PASSWORD 'isor'"
[ "$(as_postgres "SELECT 1 FROM pg_database WHERE datname = 'isor'")" = 1 ] || as_postgres "CREATE DATABASE isor OWNER isor"

PGPASSWORD=isor PGOPTIONS="-c client_min_messages=warning" psql -q -h localhost -U isor -d isor -v ON_ERROR_STOP=1 -f src/schema.sql -f stubs/schema.sql
