#!/usr/bin/env python3
"""Stand-in for an SMTP server (a real mail server cannot be had here).

A minimal SMTP receiver (RFC 5321 subset: EHLO/HELO, MAIL FROM, RCPT TO, DATA, RSET, NOOP, QUIT)
that accepts every message and stores it, as received, in a folder: one .eml file per message,
with X-Envelope-From / X-Envelope-To lines on top. No TLS and no AUTH are offered, so the
program's mail settings must use security "none" (or SSL off) for it.
Usage: smtp_stub.py [port] [folder]  (default 2525 and ./mail beside this script; env
SMTP_STUB_PORT / SMTP_STUB_DIR). Written with sockets only: python's smtpd module is gone in 3.12.
"""
import os
import socketserver
import sys
import time
import uuid

FOLDER = None


class Session(socketserver.StreamRequestHandler):
    def send(self, line):
        self.wfile.write((line + "\r\n").encode("ascii"))
        self.wfile.flush()

    def handle(self):
        self.send("220 localhost RENRENOR SMTP stand-in ready")
        sender, rcpts = None, []
        while True:
            raw = self.rfile.readline()
            if not raw:
                return
            line = raw.decode("utf-8", "replace").rstrip("\r\n")
            verb = line[:4].upper()
            arg = line[4:].strip()
            if verb == "EHLO":
                self.send("250-localhost")
                self.send("250-8BITMIME")
                self.send("250 SMTPUTF8")
            elif verb == "HELO":
                self.send("250 localhost")
            elif verb == "MAIL" and arg.upper().startswith("FROM:"):
                sender, rcpts = address(arg[5:]), []
                self.send("250 OK")
            elif verb == "RCPT" and arg.upper().startswith("TO:"):
                if sender is None:
                    self.send("503 MAIL FROM first")
                else:
                    rcpts.append(address(arg[3:]))
                    self.send("250 OK")
            elif verb == "DATA":
                if not rcpts:
                    self.send("503 RCPT TO first")
                    continue
                self.send("354 End data with <CR><LF>.<CR><LF>")
                body = []
                while True:
                    part = self.rfile.readline()
                    if not part:
                        return
                    if part in (b".\r\n", b".\n"):
                        break
                    body.append(part[1:] if part.startswith(b"..") else part)
                name = store(sender, rcpts, b"".join(body))
                self.send("250 OK stored as " + name)
                sender, rcpts = None, []
            elif verb == "RSET":
                sender, rcpts = None, []
                self.send("250 OK")
            elif verb == "NOOP":
                self.send("250 OK")
            elif verb == "QUIT":
                self.send("221 Bye")
                return
            else:
                self.send("502 Command not implemented")


def address(text):
    text = text.strip()
    return text[text.find("<") + 1:text.find(">")] if "<" in text and ">" in text else text.split(" ")[0]


def store(sender, rcpts, data):
    name = time.strftime("%Y%m%d-%H%M%S-") + uuid.uuid4().hex[:8] + ".eml"
    head = "X-Envelope-From: {}\r\nX-Envelope-To: {}\r\n".format(sender, ", ".join(rcpts)).encode("utf-8")
    tmp = os.path.join(FOLDER, name + ".part")
    with open(tmp, "wb") as f:
        f.write(head + data)
    os.replace(tmp, os.path.join(FOLDER, name))
    return name


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else int(os.environ.get("SMTP_STUB_PORT", "2525"))
    FOLDER = sys.argv[2] if len(sys.argv) > 2 else os.environ.get("SMTP_STUB_DIR") or os.path.join(os.path.dirname(os.path.abspath(__file__)), "mail")
    os.makedirs(FOLDER, exist_ok=True)
    Server(("127.0.0.1", port), Session).serve_forever()
