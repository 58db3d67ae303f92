#!/bin/bash
# Starts KlidKlik under Mono with its stand-ins: builds it, starts the licence-service stand-in
# (which writes its https://localhost address into the data folder), puts the Windows program
# stand-ins of stubs/bin first on PATH and places SplashtopSOS.exe beside VelneNo.exe.
# Arguments go on to VelneNo.exe, so ./klidklik.sh --init-install runs the install switch.
set -euo pipefail
root="$(cd "$(dirname "$0")" && pwd)"
dotnet build "$root/src/VelneNo.csproj" -nologo -v q > /dev/null
out="$root/src/bin/Debug/net48"
cp "$root/stubs/bin/SplashtopSOS.exe" "$out/"
export PATH="$root/stubs/bin:$PATH"
state="${XDG_DATA_HOME:-$HOME/.local/share}/VelneRa/licence-service"
mkdir -p "$state"
python3 "$root/stubs/licence-service/server.py" "$state" > "$state/url" &
service=$!
trap 'kill $service 2>/dev/null' EXIT
for _ in $(seq 100); do [ -s "$state/url" ] && break; sleep 0.1; done
mono "$out/VelneNo.exe" "$@"
