# Settings of the SQL Server stand-in, read by stubs/start.sh and stubs/stop.sh. SQLSERVER_PORT
# must match the "ERP" connection string in src/Web.config; the tests read PG_PORT and
# PG_DATABASE from their environment, with these same defaults.
SQLSERVER_PORT=${SQLSERVER_PORT:-1433}
PG_PORT=${PG_PORT:-54330}
PG_DATABASE=${PG_DATABASE:-erp}
# The cluster lives outside the checkout, where the postgres user can reach it; one per checkout.
PG_DIR=${PG_DIR:-/var/tmp/calendarioreservas-$(echo "$raiz" | md5sum | cut -c1-8)}
