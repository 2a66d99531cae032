#!/usr/bin/env python3
"""Stand-in for the support chat server (a WebSocket at ws://127.0.0.1:<port>/, text frames of JSON).

It is not the vendor's server: a small relay written with the standard library only (RFC 6455
handshake and framing). On each connection it first sends {"type":"modules","modules":{...}} read
from the modules file (re-read per connection, so editing it switches modules for the next client).
Each {"type":"message","from","text"} frame received is appended to a JSON-lines log and relayed to
all the OTHER connected clients; a support agent is just another client.
Usage: server.py [port] [modules.json] [log.jsonl]  (default 18474, modules.json beside this script,
$TMPDIR/renrenor-chat-log.jsonl; the program finds it through RENRENOR_CHAT_URL=ws://127.0.0.1:<port>/).
"""
import base64
import datetime
import hashlib
import json
import os
import socket
import struct
import sys
import tempfile
import threading

GUID = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11"
HERE = os.path.dirname(os.path.abspath(__file__))
PORT = int(sys.argv[1]) if len(sys.argv) > 1 else 18474
MODULES = sys.argv[2] if len(sys.argv) > 2 else os.path.join(HERE, "modules.json")
LOG = sys.argv[3] if len(sys.argv) > 3 else os.path.join(tempfile.gettempdir(), "renrenor-chat-log.jsonl")

clients = {}  # socket -> send lock
clients_lock = threading.Lock()
log_lock = threading.Lock()


def read_exact(conn, n):
    data = b""
    while len(data) < n:
        chunk = conn.recv(n - len(data))
        if not chunk:
            raise ConnectionError("closed")
        data += chunk
    return data


def send_frame(conn, opcode, payload):
    n = len(payload)
    head = bytes([0x80 | opcode])
    head += bytes([n]) if n < 126 else bytes([126]) + struct.pack(">H", n) if n < 65536 else bytes([127]) + struct.pack(">Q", n)
    with clients.get(conn) or threading.Lock():
        conn.sendall(head + payload)


def read_message(conn):
    """Returns (opcode, payload) of the next whole message; continuation frames are joined."""
    opcode, parts = None, []
    while True:
        b0, b1 = read_exact(conn, 2)
        n = b1 & 0x7F
        if n == 126:
            n = struct.unpack(">H", read_exact(conn, 2))[0]
        elif n == 127:
            n = struct.unpack(">Q", read_exact(conn, 8))[0]
        mask = read_exact(conn, 4) if b1 & 0x80 else b"\0\0\0\0"
        data = bytes(c ^ mask[i % 4] for i, c in enumerate(read_exact(conn, n)))
        op = b0 & 0x0F
        if op >= 8:  # control frames may come between fragments
            return op, data
        opcode = opcode if op == 0 else op
        parts.append(data)
        if b0 & 0x80:
            return opcode, b"".join(parts)


def handshake(conn):
    request = b""
    while b"\r\n\r\n" not in request:
        chunk = conn.recv(4096)
        if not chunk or len(request) > 65536:
            return False
        request += chunk
    headers = {}
    for line in request.decode("latin-1").split("\r\n")[1:]:
        if ":" in line:
            k, v = line.split(":", 1)
            headers[k.strip().lower()] = v.strip()
    key = headers.get("sec-websocket-key")
    if not key or "websocket" not in headers.get("upgrade", "").lower():
        conn.sendall(b"HTTP/1.1 400 Bad Request\r\nContent-Length: 0\r\nConnection: close\r\n\r\n")
        return False
    accept = base64.b64encode(hashlib.sha1((key + GUID).encode()).digest()).decode()
    conn.sendall(("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\n"
                  "Sec-WebSocket-Accept: " + accept + "\r\n\r\n").encode())
    return True


def send_json(conn, obj):
    send_frame(conn, 0x1, json.dumps(obj, ensure_ascii=False).encode("utf-8"))


def on_message(conn, peer, payload):
    try:
        frame = json.loads(payload.decode("utf-8"))
    except ValueError:
        return
    if not isinstance(frame, dict) or frame.get("type") != "message" or not isinstance(frame.get("text"), str):
        return
    out = {"type": "message", "from": str(frame.get("from") or ""), "text": frame["text"]}
    with log_lock, open(LOG, "a", encoding="utf-8") as log:
        entry = {"at": datetime.datetime.now().isoformat(timespec="seconds"), "peer": peer, **out}
        log.write(json.dumps(entry, ensure_ascii=False) + "\n")
    with clients_lock:
        others = [c for c in clients if c is not conn]
    for other in others:
        try:
            send_json(other, out)
        except OSError:
            pass


def serve(conn, addr):
    peer = "%s:%d" % addr
    try:
        if not handshake(conn):
            return
        with open(MODULES, encoding="utf-8") as f:
            send_json(conn, {"type": "modules", "modules": json.load(f)})
        with clients_lock:
            clients[conn] = threading.Lock()
        while True:
            opcode, payload = read_message(conn)
            if opcode == 0x8:
                send_frame(conn, 0x8, payload[:2])
                break
            if opcode == 0x9:
                send_frame(conn, 0xA, payload)
            elif opcode == 0x1:
                on_message(conn, peer, payload)
    except (OSError, ConnectionError, ValueError) as e:
        print("chat stand-in: %s: %s" % (peer, e), file=sys.stderr)
    finally:
        with clients_lock:
            clients.pop(conn, None)
        conn.close()


def main():
    server = socket.create_server(("127.0.0.1", PORT))
    print("chat stand-in on ws://127.0.0.1:%d/ (modules %s, log %s)" % (PORT, MODULES, LOG), file=sys.stderr)
    while True:
        conn, addr = server.accept()
        threading.Thread(target=serve, args=(conn, addr), daemon=True).start()


if __name__ == "__main__":
    main()
