#!/bin/bash
# Builds and starts the whole program: the SQL Server stand-in (stubs/start.sh), then the site
# under fastcgi-mono-server4 behind nginx, at http://127.0.0.1:8080/. stop.sh stops it all.
set -euo pipefail
raiz=$(cd "$(dirname "$0")" && pwd)
cd "$raiz"
mkdir -p run
dotnet build src/CalendarioReservas.csproj -nologo -v q
dotnet build stubs/SqlServer/SqlServer.csproj -c Release -nologo -v q
(cd src && npm ci --no-audit --no-fund --loglevel=error)
stubs/start.sh
nohup fastcgi-mono-server4 /applications=/:"$raiz/src/" /socket=tcp:127.0.0.1:9000 > run/fastcgi.log 2>&1 &
echo $! > run/fastcgi.pid
# nginx answers 502 until Mono listens, and the first request compiles the views.
for _ in $(seq 100); do (echo > /dev/tcp/127.0.0.1/9000) 2> /dev/null && break; sleep 0.3; done
nginx -p "$raiz/" -c deploy/nginx.conf
for _ in $(seq 60); do
  [ "$(curl -s -o /dev/null -w '%{http_code}' http://127.0.0.1:8080/)" = 200 ] && { echo "Listening on http://127.0.0.1:8080/"; exit 0; }
  sleep 1
done
echo "The site did not answer; see run/fastcgi.log and run/nginx-error.log" >&2
exit 1
