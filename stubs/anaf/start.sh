#!/usr/bin/env bash
# Starts the ANAF stand-in in the background on 127.0.0.1:${ANAF_STUB_PORT:-8790}.
# Point the program at it with: export RENRENOR_ANAF_URL=http://localhost:${ANAF_STUB_PORT:-8790}
cd "$(dirname "$0")"
PORT="${ANAF_STUB_PORT:-8790}"
nohup python3 anaf_stub.py "$PORT" >/tmp/renrenor-anaf-stub.log 2>&1 &
for _ in $(seq 1 50); do
  (exec 3<>"/dev/tcp/127.0.0.1/$PORT") 2>/dev/null && exit 0
  sleep 0.1
done
echo "ANAF stand-in did not start (see /tmp/renrenor-anaf-stub.log)" >&2
exit 1
