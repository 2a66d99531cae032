#!/usr/bin/env python3
"""Stand-in for the telemetry endpoint (POST <base>/telemetry with one JSON usage report). It is
not the vendor's server: it accepts every JSON object, stamps it with the time it arrived and
appends it as one line to its store file (JSON lines); GET returns the stored reports as a JSON
array. A body that is not a JSON object gets 400. Usage: server.py [port] [store-file]
(defaults 18473 and received.jsonl beside it; the program finds it through RENRENOR_TELEMETRY_URL).
"""
import datetime
import json
import os
import sys
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

STORE = os.path.join(os.path.dirname(os.path.abspath(__file__)), "received.jsonl")
LOCK = threading.Lock()


class Handler(BaseHTTPRequestHandler):
    def _send(self, status, payload):
        body = json.dumps(payload, ensure_ascii=False).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_POST(self):
        raw = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        try:
            report = json.loads(raw)
            if not isinstance(report, dict):
                raise ValueError
        except ValueError:
            self._send(400, {"status": "rejected", "error": "expected a JSON object"})
            return
        report["received_at"] = datetime.datetime.now(datetime.timezone.utc).isoformat()
        with LOCK, open(STORE, "a", encoding="utf-8") as f:
            f.write(json.dumps(report, ensure_ascii=False) + "\n")
        self._send(200, {"status": "stored", "event_id": report.get("event_id")})

    def do_GET(self):
        with LOCK:
            try:
                with open(STORE, encoding="utf-8") as f:
                    rows = [json.loads(line) for line in f if line.strip()]
            except OSError:
                rows = []
        self._send(200, rows)


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 18473
    if len(sys.argv) > 2:
        STORE = os.path.abspath(sys.argv[2])
    ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()
