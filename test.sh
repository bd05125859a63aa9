#!/usr/bin/env bash
# Builds the whole solution and runs every test: the Galberel (net48) tests under mono and Xvfb,
# then the RalroDex (net10.0) tests.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Enterprise.slnx
export MONO_IOMAP=all
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
log=$(mktemp)
for attempt in 1 2; do
    if xvfb-run -a mono "$runner" tests/Galberel.Tests/bin/Debug/net48/Galberel.Tests.dll -noshadow -noappdomain 2>&1 | tee "$log"; then
        break
    fi
    # Now and then mono's Windows Forms cannot open the Xvfb display ("Could not open display"), and then
    # every window test of the run fails; only such a run is repeated, once.
    grep -q "Could not open display" "$log" && [ "$attempt" = 1 ] || exit 1
done
dotnet test tests/RalroDex.Tests/RalroDex.Tests.csproj --no-build
