#!/usr/bin/env bash
# Stand-in for the vendor's update server (https://www.lensvendor.example).
# Usage: update_server.sh start LOGDIR | update_server.sh stop LOGDIR
set -euo pipefail
HERE="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
BUILD="$HERE/build"
HOST=www.lensvendor.example
CA_DEST=/usr/local/share/ca-certificates/lensvendor-stand-in.crt
[ $# -eq 2 ] || { echo "usage: $0 start|stop LOGDIR" >&2; exit 2; }
CMD=$1; mkdir -p "$2"; LOGDIR="$(cd "$2" && pwd)"; PIDFILE="$LOGDIR/update_server.pid"

port_open() { python3 -c 'import socket,sys; socket.create_connection(("127.0.0.1",443),1).close()' 2>/dev/null; }

# Each CA gets its own name: Mono picks an issuer by name, so an older one left trusted
# under the same name would hide it.
make_certs() {
  mkdir -p "$BUILD"; cd "$BUILD"
  openssl req -x509 -newkey rsa:2048 -nodes -sha256 -days 3650 -keyout ca.key -out ca.pem \
    -subj "/CN=Lens Vendor Stand-in CA $(date +%s)" -addext "basicConstraints=critical,CA:TRUE" \
    -addext "keyUsage=critical,keyCertSign,cRLSign" 2>/dev/null
  openssl req -newkey rsa:2048 -nodes -sha256 -keyout server.key -out server.csr -subj "/CN=$HOST" 2>/dev/null
  printf 'basicConstraints=CA:FALSE\nkeyUsage=digitalSignature,keyEncipherment\nextendedKeyUsage=serverAuth\nsubjectAltName=DNS:%s\n' "$HOST" > server.ext
  openssl x509 -req -in server.csr -CA ca.pem -CAkey ca.key -CAcreateserial -days 3650 -sha256 \
    -extfile server.ext -out server.pem 2>/dev/null
  cd - >/dev/null
}

case "$CMD" in
start)
  # a) certificates
  [ -f "$BUILD/ca.pem" ] && [ -f "$BUILD/server.pem" ] || make_certs
  # b) trust the CA system-wide (ca-certificates-mono runs cert-sync for Mono)
  if ! cmp -s "$BUILD/ca.pem" "$CA_DEST"; then
    mkdir -p "$(dirname "$CA_DEST")"; cp "$BUILD/ca.pem" "$CA_DEST"
    update-ca-certificates >/dev/null
  fi
  # c) hosts entry
  grep -qE "^127\.0\.0\.1[[:space:]]+$HOST([[:space:]]|\$)" /etc/hosts || echo "127.0.0.1 $HOST" >> /etc/hosts
  # d) server
  if port_open; then echo "update server: 127.0.0.1:443 already listening"; exit 0; fi
  nohup python3 "$HERE/server.py" --port 443 --cert "$BUILD/server.pem" --key "$BUILD/server.key" \
    >>"$LOGDIR/update_server.log" 2>&1 </dev/null &
  echo $! > "$PIDFILE"
  for _ in $(seq 50); do port_open && { echo "update server started (pid $(cat "$PIDFILE"))"; exit 0; }; sleep 0.2; done
  echo "update server did not come up; see $LOGDIR/update_server.log" >&2; exit 1 ;;
stop)
  if [ -f "$PIDFILE" ]; then kill "$(cat "$PIDFILE")" 2>/dev/null || true; rm -f "$PIDFILE"; fi
  echo "update server stopped" ;;
*) echo "usage: $0 start|stop LOGDIR" >&2; exit 2 ;;
esac
