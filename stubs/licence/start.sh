#!/usr/bin/env bash
# Starts the licence stand-in (server.py beside this script) on 127.0.0.1, port ${LICENSE_STUB_PORT:-18471}.
exec bash "$(dirname "$0")/../start-python.sh" licence server.py "${LICENSE_STUB_PORT:-18471}" "$@"
