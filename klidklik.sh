#!/bin/bash
# Starts KlidKlik under Mono with its stand-ins: builds it, starts the licence-service stand-in
# (which writes its https://localhost address into the data folder) and the internet stand-in
# (a proxy that mono alone is pointed at through http_proxy), puts the Windows program
# stand-ins of stubs/bin first on PATH and places SplashtopSOS.exe beside VelneNo.exe.
# Arguments go on to VelneNo.exe, so ./klidklik.sh --init-install runs the install switch.
set -euo pipefail
root="$(cd "$(dirname "$0")" && pwd)"
dotnet build "$root/src/VelneNo.csproj" -nologo -v q > /dev/null
out="$root/src/bin/Debug/net48"
cp "$root/stubs/bin/SplashtopSOS.exe" "$out/"
export PATH="$root/stubs/bin:$PATH"
state="${XDG_DATA_HOME:-$HOME/.local/share}/VelneRa"
mkdir -p "$state/licence-service" "$state/internet"
python3 "$root/stubs/licence-service/server.py" "$state/licence-service" > "$state/licence-service/url" &
service=$!
python3 "$root/stubs/internet/server.py" "$state/internet" > "$state/internet/url" &
internet=$!
trap 'kill $service $internet 2>/dev/null' EXIT
for _ in $(seq 100); do [ -s "$state/licence-service/url" ] && [ -s "$state/internet/url" ] && break; sleep 0.1; done
http_proxy="$(cat "$state/internet/url")" no_proxy=localhost,127.0.0.1 mono "$out/VelneNo.exe" "$@"
