#!/usr/bin/env bash
# Starts the SMTP stand-in in the background on 127.0.0.1:${SMTP_STUB_PORT:-2525}; messages land in
# ${SMTP_STUB_DIR:-stubs/smtp/mail}. In the program's Settings → E-mail: server localhost, that port,
# security "none".
exec bash "$(dirname "$0")/../start-python.sh" smtp smtp_stub.py "${SMTP_STUB_PORT:-2525}" \
  "${SMTP_STUB_DIR:-$(cd "$(dirname "$0")" && pwd)/mail}"
