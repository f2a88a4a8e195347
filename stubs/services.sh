#!/usr/bin/env bash
# Starts what the module needs on this machine: Mono (installed from Debian's packages when it is
# missing), PostgreSQL 15 with the database psr and its schema (db/ and the stand-ins' own tables),
# and the open-data portal stand-in (stubs/opendata.py) on 127.0.0.1.
# "services.sh start [database] [open-data port]" (default psr 8765); "services.sh stop" stops them.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
database=${2:-psr}
port=${3:-8765}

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
    echo "select 1 from pg_database where datname = :'database'" \
        | runuser -u postgres -- psql -tA -v database="$database" | grep -q 1 \
        || runuser -u postgres -- createdb -O psr "$database"
    PGPASSWORD=psr PGOPTIONS=--client-min-messages=warning psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -U psr -d "$database" -f "$root/db/schema.sql" -f "$root/stubs/stubs.sql"
    pidfile=/tmp/telvovio-opendata-$port.pid
    if ! { [ -f "$pidfile" ] && kill -0 "$(cat "$pidfile")" 2>/dev/null; }; then
        nohup python3 "$root/stubs/opendata.py" "$port" "$database" >/dev/null 2>&1 &
        echo $! > "$pidfile"
        for _ in $(seq 50); do (echo > "/dev/tcp/127.0.0.1/$port") 2>/dev/null && break; sleep 0.1; done
    fi
    ;;
stop)
    for pidfile in /tmp/telvovio-opendata-*.pid; do
        [ -f "$pidfile" ] && kill "$(cat "$pidfile")" 2>/dev/null || true
        rm -f "$pidfile"
    done
    pg_ctlcluster 15 main stop
    ;;
esac
