#!/usr/bin/env bash
# Starts the SMTP stand-in in the background on 127.0.0.1:${SMTP_STUB_PORT:-2525}; messages land in
# ${SMTP_STUB_DIR:-stubs/smtp/mail}. In the program's Settings → E-mail: server localhost, that port,
# security "none".
cd "$(dirname "$0")"
PORT="${SMTP_STUB_PORT:-2525}"
nohup python3 smtp_stub.py "$PORT" "${SMTP_STUB_DIR:-$PWD/mail}" >/tmp/renrenor-smtp-stub.log 2>&1 &
for _ in $(seq 1 50); do
  (exec 3<>"/dev/tcp/127.0.0.1/$PORT") 2>/dev/null && exit 0
  sleep 0.1
done
echo "SMTP stand-in did not start (see /tmp/renrenor-smtp-stub.log)" >&2
exit 1
