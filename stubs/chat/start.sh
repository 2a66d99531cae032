#!/usr/bin/env bash
# Starts the chat stand-in (server.py beside this script) in the background on 127.0.0.1, port
# ${CHAT_STUB_PORT:-18474}, unless something already answers there; waits until it listens.
set -euo pipefail
cd "$(dirname "$0")"
PORT="${CHAT_STUB_PORT:-18474}"
listening() { python3 -c "import socket,sys; socket.create_connection(('127.0.0.1', int(sys.argv[1])), 1)" "$PORT" 2>/dev/null; }
listening && exit 0
nohup python3 server.py "$PORT" "$@" > "${TMPDIR:-/tmp}/renrenor-chat-stub.log" 2>&1 &
echo $! > "${TMPDIR:-/tmp}/renrenor-chat-stub.pid"
for _ in $(seq 50); do listening && exit 0; sleep 0.1; done
echo "chat stand-in did not start on port $PORT" >&2
exit 1
