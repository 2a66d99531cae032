#!/usr/bin/env python3
"""Stand-in for the update feed: answers every GET with the version file it reads from disk at
that moment ({version, downloadUrl, notes, mandatory}), so editing the file changes what the
program sees. It is not the vendor's feed. A missing file gives 404, a file that is not a JSON
object 500. Usage: server.py [port] [version-file]  (defaults 18472 and version.json beside it;
the program reads the feed address from RENRENOR_UPDATE_URL).
"""
import json
import os
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

VERSION_FILE = os.path.join(os.path.dirname(os.path.abspath(__file__)), "version.json")


class Handler(BaseHTTPRequestHandler):
    def _send(self, status, body, ctype="application/json; charset=utf-8"):
        self.send_response(status)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        try:
            with open(VERSION_FILE, "rb") as f:
                body = f.read()
        except OSError:
            self._send(404, b'{"error":"version file missing"}')
            return
        try:
            if not isinstance(json.loads(body), dict):
                raise ValueError
        except ValueError:
            self._send(500, b'{"error":"version file is not a JSON object"}')
            return
        self._send(200, body)


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 18472
    if len(sys.argv) > 2:
        VERSION_FILE = os.path.abspath(sys.argv[2])
    ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()
