#!/usr/bin/env bash
# Starts the PostgreSQL server behind the SQL Server stand-in on 127.0.0.1: installs Debian's
# postgresql when it is missing, starts its cluster, and creates the user and database dms.
set -euo pipefail
if ! ls /usr/lib/postgresql/*/bin/postgres >/dev/null 2>&1; then
	apt-get update -qq
	DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql >/dev/null
fi
version=$(ls /usr/lib/postgresql | sort -n | tail -n 1)
[ -d "/etc/postgresql/$version/main" ] || pg_createcluster "$version" main >/dev/null
pg_ctlcluster "$version" main status >/dev/null || pg_ctlcluster "$version" main start
sql() { runuser -u postgres -- psql -qtAc "$1"; }
[ "$(sql "SELECT 1 FROM pg_roles WHERE rolname='dms'")" = 1 ] || sql "CREATE USER dms PASSWORD 'dms'"
[ "$(sql "SELECT 1 FROM pg_database WHERE datname='dms'")" = 1 ] || sql "CREATE DATABASE dms OWNER dms"
