#!/usr/bin/env bash
# Builds the whole solution and runs every test: the Galberel (net48) tests under mono and Xvfb,
# then the RalroDex (net10.0) tests.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Enterprise.slnx
export MONO_IOMAP=all
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
xvfb-run -a mono "$runner" tests/Galberel.Tests/bin/Debug/net48/Galberel.Tests.dll -noshadow -noappdomain
dotnet test tests/RalroDex.Tests/RalroDex.Tests.csproj --no-build
