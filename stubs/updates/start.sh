#!/usr/bin/env bash
# Starts the updates stand-in (server.py beside this script) on 127.0.0.1, port ${UPDATE_STUB_PORT:-18472}.
exec bash "$(dirname "$0")/../start-python.sh" updates server.py "${UPDATE_STUB_PORT:-18472}" "$@"
