#!/bin/bash
# Starts the SQL Server stand-in (see README): a private PostgreSQL cluster on 127.0.0.1, with
# the ERP's schema, and the TDS front end of stubs/SqlServer that the site connects to.
# Process ids go to run/; stubs/stop.sh stops both.
set -euo pipefail
raiz=$(cd "$(dirname "$0")/.." && pwd)
. "$raiz/stubs/settings.sh"
mkdir -p "$raiz/run" "$PG_DIR"
chown postgres "$PG_DIR"
bin=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)
como_postgres() { runuser -u postgres -- "$@"; }
if [ ! -f "$PG_DIR/data/PG_VERSION" ]; then
  como_postgres "$bin/initdb" -D "$PG_DIR/data" --auth=trust -U postgres -E UTF8 --locale=C.UTF-8 > "$PG_DIR/initdb.log"
fi
como_postgres "$bin/pg_ctl" -D "$PG_DIR/data" -l "$PG_DIR/postgres.log" -w \
  -o "-k $PG_DIR -c listen_addresses=127.0.0.1 -p $PG_PORT" start > /dev/null
psql="psql -h 127.0.0.1 -p $PG_PORT -U postgres -v ON_ERROR_STOP=1 -q"
if [ -z "$($psql -d postgres -tAc "select 1 from pg_database where datname = '$PG_DATABASE'")" ]; then
  $psql -d postgres -c "create database $PG_DATABASE"
  $psql -d "$PG_DATABASE" -f "$raiz/stubs/schema.sql"
fi
nohup dotnet "$raiz/stubs/SqlServer/bin/Release/net10.0/SqlServer.dll" "$SQLSERVER_PORT" \
  "Host=127.0.0.1;Port=$PG_PORT;Username=postgres;Database=$PG_DATABASE" > "$raiz/run/sqlserver.log" 2>&1 &
echo $! > "$raiz/run/sqlserver.pid"
for _ in $(seq 50); do
  (echo > /dev/tcp/127.0.0.1/$SQLSERVER_PORT) 2> /dev/null && exit 0
  sleep 0.2
done
echo "SQL Server stand-in did not start; see run/sqlserver.log" >&2
exit 1
