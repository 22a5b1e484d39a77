#!/bin/bash
# Stops what stubs/start.sh started: the SQL Server stand-in, by its process id, and PostgreSQL.
raiz=$(cd "$(dirname "$0")/.." && pwd)
. "$raiz/stubs/settings.sh"
if [ -f "$raiz/run/sqlserver.pid" ]; then
  kill "$(cat "$raiz/run/sqlserver.pid")" 2> /dev/null
  rm -f "$raiz/run/sqlserver.pid"
fi
bin=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)
[ -f "$PG_DIR/data/postmaster.pid" ] && runuser -u postgres -- "$bin/pg_ctl" -D "$PG_DIR/data" -m fast -w stop > /dev/null
exit 0
