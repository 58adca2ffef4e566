#!/bin/bash
# Starts the program under Mono with the stand-ins it needs (see README): the lens-controller
# stand-in on COM3 in the program's folder, the update-server stand-in, and an Xvfb display
# when none is set.
#   ./start.sh [program switches...]
#   CONTROLLER_ARGS="--lens 50 --revision 17" ./start.sh    (stand-in controller options)
here=$(cd "$(dirname "$0")" && pwd)
bin=$here/CaldeBex/bin/Debug/net48
[ -e "$bin/CaldeBex.exe" ] || dotnet build "$here/CaldeBex/CaldeBex.csproj" || exit 1
mkdir -p "$bin/Logs"
"$here/stubs/update_server/update_server.sh" start "$bin/Logs"
"$here/stubs/serial.sh" start "$bin" COM3 $CONTROLLER_ARGS || exit 1
cleanup() {
    "$here/stubs/serial.sh" stop "$bin" COM3
    "$here/stubs/update_server/update_server.sh" stop "$bin/Logs"
    [ -z "$xvfb" ] || kill $xvfb
}
trap cleanup EXIT
trap exit INT TERM
if [ -z "$DISPLAY" ]; then
    Xvfb :77 -screen 0 1280x1024x24 >/dev/null 2>&1 &
    xvfb=$!
    export DISPLAY=:77
    sleep 1
fi
cd "$bin" && MONO_IOMAP=all LD_PRELOAD=$here/stubs/build/ioctl_shim.so mono CaldeBex.exe "$@"
