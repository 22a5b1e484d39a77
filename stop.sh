#!/bin/bash
# Stops what start.sh started, by the process ids in run/.
raiz=$(cd "$(dirname "$0")" && pwd)
for servico in nginx fastcgi; do
  if [ -f "$raiz/run/$servico.pid" ]; then
    kill "$(cat "$raiz/run/$servico.pid")" 2> /dev/null
    rm -f "$raiz/run/$servico.pid"
  fi
done
"$raiz/stubs/stop.sh"
