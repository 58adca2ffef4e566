#!/bin/bash
# Builds the program and its tests and runs them under Mono, with the update-server stand-in
# and an Xvfb display when none is set. The runner is copied beside the program so that the
# program finds its lens list and settings where it would when started.
set -e
here=$(cd "$(dirname "$0")" && pwd)
dotnet build "$here/Tests.csproj"
bin=$here/bin/Debug/net48
cp -r ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/. "$bin/"
"$here/../stubs/serial.sh" build
"$here/../stubs/update_server/update_server.sh" start "$bin/Logs"
if [ -z "$DISPLAY" ]; then
    Xvfb :79 -screen 0 1280x1024x24 >/dev/null 2>&1 &
    xvfb=$!
    export DISPLAY=:79
    sleep 1
fi
cd "$bin"
status=0
MONO_IOMAP=all LD_PRELOAD=$here/../stubs/build/ioctl_shim.so mono xunit.console.exe Tests.dll -parallel none -noshadow "$@" || status=$?
"$here/../stubs/update_server/update_server.sh" stop "$bin/Logs"
[ -z "$xvfb" ] || kill $xvfb 2>/dev/null || true
exit $status
