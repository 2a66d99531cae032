#!/usr/bin/env bash
# Starts the chat stand-in (server.py beside this script) on 127.0.0.1, port ${CHAT_STUB_PORT:-18474}.
exec bash "$(dirname "$0")/../start-python.sh" chat server.py "${CHAT_STUB_PORT:-18474}" "$@"
