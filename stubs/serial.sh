#!/bin/bash
# Stand-in for a serial lens controller on a virtual COM port: a socat pty pair with
# lens_controller.py on the device end, so the program can run without the hardware.
#   serial.sh start DIR COMn [controller args...]   -> host opens DIR/COMn
#   serial.sh stop DIR COMn
#   serial.sh build                                 -> only builds the shim
# Run the program with LD_PRELOAD=stubs/build/ioctl_shim.so so SerialPort.Open works on a pty.
here=$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)
cmd=$1 dir=$2 port=$3
so=$here/build/ioctl_shim.so
if [ ! -e "$so" ] || [ "$here/ioctl_shim.c" -nt "$so" ]; then
    mkdir -p "$here/build" && gcc -shared -fPIC -o "$so" "$here/ioctl_shim.c" -ldl || exit 1
fi
[ "$cmd" = build ] && exit 0
if [ -z "$cmd" ] || [ -z "$dir" ] || [ -z "$port" ]; then
    echo "usage: $0 start|stop DIR COMn [controller args...]" >&2; exit 2
fi
shift 3
base=$dir/$port

wait_for() {  # wait up to 5 s for all given paths to exist
    for _ in $(seq 100); do
        local ok=1
        for f in "$@"; do [ -e "$f" ] || ok=0; done
        [ $ok = 1 ] && return 0
        sleep 0.05
    done
    echo "timeout waiting for $*" >&2; return 1
}

case $cmd in
start)
    rm -f "$base.ctl"
    socat pty,raw,echo=0,link="$base" pty,raw,echo=0,link="$base.device" \
        </dev/null >>"$base.log" 2>&1 &
    spid=$!
    wait_for "$base" "$base.device" || { kill $spid; exit 1; }
    python3 -u "$here/lens_controller.py" --device "$base.device" --host-port "$base" \
        --control "$base.ctl" "$@" </dev/null >>"$base.log" 2>&1 &
    cpid=$!
    wait_for "$base.ctl" || { kill $cpid $spid; exit 1; }
    echo "$cpid $spid" >"$base.pids"
    ;;
stop)
    [ -f "$base.pids" ] && kill $(cat "$base.pids") 2>/dev/null
    rm -f "$base" "$base.device" "$base.ctl" "$base.pids"
    ;;
*)
    echo "usage: $0 start|stop DIR COMn [controller args...]" >&2; exit 2
    ;;
esac
