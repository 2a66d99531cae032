#!/usr/bin/env bash
# Starts the ANAF stand-in on 127.0.0.1:${ANAF_STUB_PORT:-8790}.
# Point the program at it with: export RENRENOR_ANAF_URL=http://localhost:${ANAF_STUB_PORT:-8790}
exec bash "$(dirname "$0")/../start-python.sh" anaf anaf_stub.py "${ANAF_STUB_PORT:-8790}"
