#!/bin/sh
# Builds the whole suite; with "test", also runs the tests under Xvfb (Mono runs the net48 code).
set -e
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build selbeVio.sln
if [ "$1" = "test" ]; then
    timeout 2400 xvfb-run -a dotnet test tests/selbeVio.Tests/selbeVio.Tests.csproj --no-build
fi
