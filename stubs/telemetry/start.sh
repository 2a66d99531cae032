#!/usr/bin/env bash
# Starts the telemetry stand-in (server.py beside this script) on 127.0.0.1, port ${TELEMETRY_STUB_PORT:-18473}.
exec bash "$(dirname "$0")/../start-python.sh" telemetry server.py "${TELEMETRY_STUB_PORT:-18473}" "$@"
