#!/usr/bin/env bash
# Starts the Dorrovik server stand-in (stubs/DorrovikServer): local CA + server certificate, trust stores (system and Mono), /etc/hosts lines, build, run in the background.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
srv="$here/DorrovikServer"
run="$srv/run"
certs="$run/certs"
hosts=(www.racehub.example www.race-portal.example www.lap-portal.example)
marker="# gardabex-dorrovik-stand-in"
mkdir -p "$certs"

if [ -f "$run/server.pid" ] && kill -0 "$(cat "$run/server.pid")" 2>/dev/null; then
  echo "Dorrovik stand-in already running (pid $(cat "$run/server.pid"))."
  exit 0
fi

# Local CA (made once, kept so the trust stores do not change at every start) and a fresh server certificate.
if [ ! -f "$certs/ca.crt" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -sha256 -days 825 -keyout "$certs/ca.key" -out "$certs/ca.crt" \
    -subj "/CN=GardaBex Dorrovik stand-in CA" \
    -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign" 2>/dev/null
fi
san=$(printf 'DNS:%s,' "${hosts[@]}"); san=${san%,}
openssl req -newkey rsa:2048 -nodes -sha256 -keyout "$certs/server.key" -out "$certs/server.csr" -subj "/CN=${hosts[0]}" 2>/dev/null
printf 'subjectAltName=%s\nbasicConstraints=CA:FALSE\nkeyUsage=critical,digitalSignature,keyEncipherment\nextendedKeyUsage=serverAuth\n' "$san" > "$certs/server.ext"
openssl x509 -req -sha256 -days 365 -in "$certs/server.csr" -CA "$certs/ca.crt" -CAkey "$certs/ca.key" -CAcreateserial \
  -extfile "$certs/server.ext" -out "$certs/server.crt" 2>/dev/null

# Trust the CA: system store, then Mono's (Mono may still be installing: wait for cert-sync).
if ! cmp -s "$certs/ca.crt" /usr/local/share/ca-certificates/gardabex-dorrovik-stand-in.crt; then
  cp "$certs/ca.crt" /usr/local/share/ca-certificates/gardabex-dorrovik-stand-in.crt
  update-ca-certificates >/dev/null 2>&1
fi
for _ in $(seq 1 120); do command -v cert-sync >/dev/null && break; echo "waiting for cert-sync (Mono)…"; sleep 5; done
cert-sync --quiet /etc/ssl/certs/ca-certificates.crt

# Point the hosts at this machine (written in place: /etc/hosts may be a mount).
tmp=$(mktemp); grep -v "$marker\$" /etc/hosts > "$tmp" || true
echo "127.0.0.1 ${hosts[*]} $marker" >> "$tmp"
cat "$tmp" > /etc/hosts; rm -f "$tmp"

dotnet build "$srv/DorrovikServer.csproj" -c Release -nologo -v q >"$run/build.log" 2>&1 || { cat "$run/build.log"; exit 1; }
cd "$srv"
Kestrel__Endpoints__Https__Certificate__Path="$certs/server.crt" \
Kestrel__Endpoints__Https__Certificate__KeyPath="$certs/server.key" \
  setsid nohup dotnet "$srv/bin/Release/net10.0/DorrovikServer.dll" --contentRoot "$srv" >>"$run/server.log" 2>&1 < /dev/null &
echo $! > "$run/server.pid"

for _ in $(seq 1 60); do
  if curl -fsS -o /dev/null 2>/dev/null "https://${hosts[0]}/api/v3/version.php"; then
    echo "Dorrovik stand-in up on https://${hosts[0]}/api/ (pid $(cat "$run/server.pid"), log $run/server.log, data $run/data)."
    exit 0
  fi
  kill -0 "$(cat "$run/server.pid")" 2>/dev/null || { tail -20 "$run/server.log"; exit 1; }
  sleep 1
done
echo "Dorrovik stand-in did not answer; see $run/server.log" >&2
exit 1
