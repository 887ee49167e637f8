#!/usr/bin/env bash
# Starts everything on Linux: builds the connector and the stand-ins, lays out run/, starts the Dorrovik server stand-in,
# then the Le Mans Ultimate stand-in (stubs/Lmu), which runs GardaBex.exe in its own process under Mono (Xvfb if no DISPLAY).
# usage: stubs/run.sh [--session <file.json>] [--time-scale <x>] [-- <GardaBex.exe args>]   (arguments go to LMU.exe)
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
root="$(dirname "$here")"
run="$root/run"
cd "$root"

need=()
command -v mono >/dev/null || need+=(mono-devel)
dpkg -s libgdiplus >/dev/null 2>&1 || need+=(libgdiplus)
command -v xvfb-run >/dev/null || need+=(xvfb xauth)
ldconfig -p | grep -q libsqlite3.so.0 || need+=(libsqlite3-0)
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}"
fi

for project in GardaBex.App/GardaBex.App.csproj stubs/Overlays/GardaBex.Overlays.Stub.csproj stubs/Lmu/Lmu.csproj; do
  echo "building $project"
  dotnet build "$project" -c Release -nologo -v q -clp:ErrorsOnly
done

# run/: the connector with its dlls, the Mono overlays stand-in over the WPF build, the game stand-in and its session.
rm -rf "$run"
mkdir -p "$run"
cp -r GardaBex.App/bin/Release/net48/. "$run/"
cp stubs/Overlays/bin/Release/net48/GardaBex.Overlays.dll "$run/"
cp stubs/Lmu/bin/Release/net48/LMU.exe stubs/Lmu/session.sample.json "$run/"
# The connector runs inside LMU.exe, so that process needs the connector's assembly binding redirects.
if [ -f "$run/GardaBex.exe.config" ]; then cp "$run/GardaBex.exe.config" "$run/LMU.exe.config"; fi

"$here/start-server.sh"

export MONO_IOMAP=all
echo "Starting the Le Mans Ultimate stand-in (run/LMU.exe); connector logs: ~/.local/share/GardaBex/logs"
if [ -n "${DISPLAY:-}" ]; then
  exec mono "$run/LMU.exe" "$@"
else
  exec xvfb-run -a -s "-screen 0 1600x1000x24" mono "$run/LMU.exe" "$@"
fi
