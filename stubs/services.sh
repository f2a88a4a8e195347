#!/usr/bin/env bash
# Starts what the module needs on this machine: Mono (installed from Debian's packages when it is
# missing), PostgreSQL 15 with the database psr and its schema (db/ and the stand-ins' own tables).
# "services.sh start [database]" (default psr); "services.sh stop" stops them.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
database=${2:-psr}

case "${1:-start}" in
start)
    if ! command -v mono >/dev/null; then
        apt-get update -qq
        DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete >/dev/null
    fi
    if ! pg_lsclusters -h | awk '$1 == "15" && $2 == "main" && $4 == "online"' | grep -q .; then
        pg_ctlcluster 15 main start
    fi
    runuser -u postgres -- psql -q -v ON_ERROR_STOP=1 -c \
        "do \$\$ begin if not exists (select from pg_roles where rolname = 'psr') then create role psr login password 'psr'; end if; end \$\$;"
    runuser -u postgres -- psql -tAc "select 1 from pg_database where datname = '$database'" | grep -q 1 \
        || runuser -u postgres -- createdb -O psr "$database"
    PGPASSWORD=psr PGOPTIONS=--client-min-messages=warning psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -U psr -d "$database" -f "$root/db/schema.sql" -f "$root/stubs/stubs.sql"
    ;;
stop)
    pg_ctlcluster 15 main stop
    ;;
esac
