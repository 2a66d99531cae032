#!/usr/bin/env python3
"""Stand-in for the licence server (POST <base>/register and <base>/validate, JSON bodies).

It is not the vendor's server: it knows no licence and REFUSES every request. Each answer is
HTTP 200 with valid=false / is_licensed=false and a message naming the machine that asked, so the
program's licence check runs its "server refused" path; a body that is not JSON gets 400.
Usage: server.py [port]  (default 18471; the program finds it through RENRENOR_LICENSE_URL).
"""
import json
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer


class Handler(BaseHTTPRequestHandler):
    def _answer(self, status, payload):
        body = json.dumps(payload, ensure_ascii=False).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_POST(self):
        raw = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        try:
            req = json.loads(raw or b"{}")
            if not isinstance(req, dict):
                raise ValueError("not an object")
        except ValueError:
            self._answer(400, {"valid": False, "message": "Cerere invalidă."})
            return
        machine = str(req.get("machine_id") or "necunoscut")
        action = self.path.rstrip("/").rsplit("/", 1)[-1]
        what = "Cheia de licență" if req.get("license_key") else "Mașina"
        self._answer(200, {
            "valid": False,
            "is_licensed": False,
            "machine_id": machine,
            "message": f"{what} nu este recunoscută de serverul de licențe ({action}, {machine}).",
        })

    def do_GET(self):
        self._answer(200, {"valid": False, "is_licensed": False, "message": "Licență refuzată."})


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 18471
    ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()
