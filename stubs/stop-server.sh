#!/usr/bin/env bash
# Stops the Dorrovik server stand-in started by start-server.sh and removes its /etc/hosts lines.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
pidfile="$here/DorrovikServer/run/server.pid"
if [ -f "$pidfile" ]; then
  pid=$(cat "$pidfile")
  if kill -0 "$pid" 2>/dev/null; then
    kill "$pid"
    for _ in $(seq 1 20); do kill -0 "$pid" 2>/dev/null || break; sleep 0.5; done
  fi
  rm -f "$pidfile"
fi
tmp=$(mktemp); grep -v "# gardabex-dorrovik-stand-in\$" /etc/hosts > "$tmp" || true
cat "$tmp" > /etc/hosts; rm -f "$tmp"
echo "Dorrovik stand-in stopped."
