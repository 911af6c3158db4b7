#!/usr/bin/env bash
# Builds everything (the C stand-ins too) and runs the tests under Xvfb with the stand-ins.
set -eu
top=$(cd "$(dirname "$0")" && pwd)
dotnet build "$top/tests/StarTrek.Tests.csproj" -nologo -v q
out="$top/tests/bin/Debug/net48"
export LD_LIBRARY_PATH="$out${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
export LD_PRELOAD="$out/libptyshim.so"
xvfb-run -a dotnet test "$top/tests/StarTrek.Tests.csproj" --no-build -nologo "$@"
