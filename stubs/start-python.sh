#!/usr/bin/env bash
# Shared by the stand-ins' start.sh: starts stubs/NAME/SCRIPT (Python 3) in the background on
# 127.0.0.1:PORT with the further arguments, unless something already answers there, and waits
# until it listens. Log and pid in ${TMPDIR:-/tmp}/renrenor-NAME-stub.{log,pid}.
# Usage: start-python.sh NAME SCRIPT PORT [ARGS...]
set -euo pipefail
NAME="$1" SCRIPT="$2" PORT="$3"
shift 3
cd "$(dirname "$0")/$NAME"
listening() { python3 -c "import socket,sys; socket.create_connection(('127.0.0.1', int(sys.argv[1])), 1)" "$PORT" 2>/dev/null; }
listening && exit 0
nohup python3 "$SCRIPT" "$PORT" "$@" > "${TMPDIR:-/tmp}/renrenor-$NAME-stub.log" 2>&1 &
echo $! > "${TMPDIR:-/tmp}/renrenor-$NAME-stub.pid"
for _ in $(seq 50); do listening && exit 0; sleep 0.1; done
echo "$NAME stand-in did not start on port $PORT (see ${TMPDIR:-/tmp}/renrenor-$NAME-stub.log)" >&2
exit 1
