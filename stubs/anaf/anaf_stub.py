#!/usr/bin/env python3
"""Stand-in for the ANAF public web services (the real ones cannot be reached from here).

Answers the two requests the program sends (Infrastructure/Fiscal/AnafService.cs):
  POST /api/PlatitorTvaRest/v9/tva   body [{"cui": 14399840, "data": "2026-12-25"}, ...]
       -> {"cod": 200, "message": "SUCCESS", "found": [...], "notFound": [...]}
  GET  /bilant?an=2024&cui=14399840
       -> {"an": 2024, "cui": 14399840, "deni": ..., "caen": ..., "den_caen": ..., "i": [...]}
from the data file (data.json beside this script, or ANAF_STUB_DATA), re-read on every request.
A CUI missing from the file goes into notFound; a year without a balance sheet gives an empty "i".
Usage: anaf_stub.py [port]  (default 8790; the program finds it through RENRENOR_ANAF_URL).
"""
import json
import os
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlparse, parse_qs

DATA = os.environ.get("ANAF_STUB_DATA") or os.path.join(os.path.dirname(os.path.abspath(__file__)), "data.json")


def load():
    with open(DATA, encoding="utf-8") as f:
        return json.load(f)


class Handler(BaseHTTPRequestHandler):
    def reply(self, status, obj):
        body = json.dumps(obj, ensure_ascii=False).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_POST(self):
        if not urlparse(self.path).path.rstrip("/").endswith("/tva"):
            return self.reply(404, {"cod": 404, "message": "Not found"})
        try:
            length = int(self.headers.get("Content-Length") or 0)
            asked = json.loads(self.rfile.read(length) or b"null")
            if not isinstance(asked, list) or not all(isinstance(a, dict) and "cui" in a for a in asked):
                raise ValueError
        except ValueError:
            return self.reply(400, {"cod": 400, "message": "Lista de CUI-uri nu este valida"})
        companies = load().get("companies", {})
        found, not_found = [], []
        for item in asked:
            cui = str(item["cui"]).strip()
            entry = companies.get(cui)
            if entry is None:
                not_found.append(int(cui) if cui.isdigit() else cui)
                continue
            entry = json.loads(json.dumps(entry))
            general = entry.setdefault("date_generale", {})
            general["cui"] = int(cui)
            general["data"] = item.get("data", "")
            found.append(entry)
        self.reply(200, {"cod": 200, "message": "SUCCESS", "found": found, "notFound": not_found})

    def do_GET(self):
        url = urlparse(self.path)
        if url.path.rstrip("/") != "/bilant":
            return self.reply(404, {"cod": 404, "message": "Not found"})
        query = parse_qs(url.query)
        year, cui = (query.get("an") or [""])[0], (query.get("cui") or [""])[0]
        if not year.isdigit() or not cui.isdigit():
            return self.reply(400, {"cod": 400, "message": "Parametrii an si cui sunt obligatorii"})
        sheet = load().get("bilant", {}).get(cui, {}).get(year)
        answer = {"an": int(year), "cui": int(cui), "deni": "", "caen": "", "den_caen": "", "i": []}
        if sheet:
            answer.update(sheet)
        self.reply(200, answer)

    def log_message(self, fmt, *args):
        sys.stderr.write("anaf-stub: " + fmt % args + "\n")


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else int(os.environ.get("ANAF_STUB_PORT", "8790"))
    ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()
