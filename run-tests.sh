#!/bin/bash
# Builds KlidKlik and runs its tests under Xvfb against a throwaway profile: HOME (the Mono
# registry with the trial dates, Mono's certificate store) and XDG_DATA_HOME point into a new
# temporary folder, removed afterwards. Arguments go on to dotnet test.
set -euo pipefail
cd "$(dirname "$0")"
export NUGET_PACKAGES="${NUGET_PACKAGES:-$HOME/.nuget/packages}" DOTNET_CLI_HOME="${DOTNET_CLI_HOME:-$HOME}"
dotnet build tests/VelneNo.Tests.csproj -nologo -v q
profile=$(mktemp -d)
# The stand-ins that the tests start run from the profile: they go with it.
trap 'pkill -f "$profile/" || true; rm -rf "$profile"' EXIT
HOME="$profile" XDG_DATA_HOME="$profile/data" xvfb-run -a -s "-screen 0 1366x900x24" \
    dotnet test tests/VelneNo.Tests.csproj --no-build -nologo "$@"
