#!/usr/bin/env bash
# Builds and runs the service under mono-service with the stand-ins of the voice card and the SFA server.
# ./start.sh [channel file]   (without one: run/lines.txt, two idle channels unless it exists)
set -e
cd "$(dirname "$0")"
dotnet build -v q ServiceLauncher/ServiceLauncher.csproj
dotnet build -v q stubs/SfaServer/SfaServer.csproj
BIN=$PWD/ServiceLauncher/bin/Debug/net48
gcc -shared -fPIC -o "$BIN/libtvcdrv.so" stubs/tvcdrv/tvcdrv.c
mkdir -p run
LINES=${1:-run/lines.txt}
[ -n "$1" ] || [ -f "$LINES" ] || printf '0\n0\n' > "$LINES"
mono stubs/SfaServer/bin/Debug/net48/SfaServer.exe http://127.0.0.1:8765/SFA/ run/recordings 3 &
SFA=$!
trap 'kill $SFA 2>/dev/null' EXIT
TVCDRV_LINES=$(realpath -m "$LINES") mono-service --no-daemon -l:"$PWD/run/vcsrv.lock" -d:"$BIN" "$BIN/ServiceLauncher.exe"
