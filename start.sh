#!/usr/bin/env bash
# Starts StarTrek with the stand-ins: a pty pair (socat) as the serial cable, the controller stand-in on
# its far end, and the program with its control port set to the near end. Runs in ./run (settings,
# calibration, dark image). Ends what it started when the program closes.
set -eu
top=$(cd "$(dirname "$0")" && pwd)
cfg=Debug
exe="$top/src/bin/$cfg/net48/StarTrek.exe"
mount="$top/stubs/Mount/bin/$cfg/net48/Mount.exe"
if [ ! -f "$exe" ] || [ ! -f "$mount" ]; then
  dotnet build "$top/src/StarTrek.csproj" -c $cfg -nologo -v q
  dotnet build "$top/stubs/Mount/Mount.csproj" -c $cfg -nologo -v q
fi
mkdir -p "$top/run"
cd "$top/run"
export STARTREK_SKY="$top/run/sky"
export LD_LIBRARY_PATH="$top/src/bin/$cfg/net48${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
export MONO_IOMAP=all
socat pty,rawer,link="$top/run/ttyA" pty,rawer,link="$top/run/ttyB" &
socat_pid=$!
trap 'kill $mount_pid $socat_pid 2>/dev/null || true' EXIT
for i in $(seq 50); do [ -e "$top/run/ttyB" ] && break; sleep 0.1; done
mono "$mount" "$top/run/ttyB" > "$top/run/mount.log" &
mount_pid=$!
# The control port in the settings points at the pty's near end.
if [ -f StarTrek.xml ]; then
  sed -i "s|<ComPort>.*</ComPort>|<ComPort>$top/run/ttyA</ComPort>|" StarTrek.xml
else
  printf '<?xml version="1.0" encoding="utf-8"?>\n<settings>\n  <ComPort>%s</ComPort>\n</settings>\n' "$top/run/ttyA" > StarTrek.xml
fi
LD_PRELOAD="$top/src/bin/$cfg/net48/libptyshim.so" mono "$exe" "$@"
