#!/usr/bin/env bash
# Creates the role jalraro and a fresh database (default: jalraro) from schema.sql and seed.sql.
# Run as root on this machine: bash db/setup.sh [database]
set -euo pipefail
db=${1:-jalraro}
here=$(cd "$(dirname "$0")" && pwd)
psql() { su postgres -c "psql -v ON_ERROR_STOP=1 -q $*"; }
psql "-tc \"SELECT 1 FROM pg_roles WHERE rolname = 'jalraro'\"" | grep -q 1 ||
    psql "-c \"CREATE ROLE jalraro LOGIN PASSWORD 'jalraro'\""
psql "-c \"DROP DATABASE IF EXISTS $db\""
psql "-c \"CREATE DATABASE $db OWNER jalraro\""
psql "-d $db -c 'CREATE EXTENSION IF NOT EXISTS postgis'"
PGPASSWORD=jalraro command psql -v ON_ERROR_STOP=1 -q -h localhost -U jalraro -d "$db" -f "$here/schema.sql" -f "$here/seed.sql" > /dev/null
