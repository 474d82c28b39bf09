#!/usr/bin/env python3
"""Stand-in for the servers the client calls, which can't be had here: the service's API
(ss-api.php), the contact picture and the public-address lookup. Serves on 127.0.0.1 at the
port given: python3 stubs/service.py PORT

Accounts are in accounts.json beside this file. The service sells the packages, so every
account answers unpaid (expired) unless a test marks it paid with POST /test/paid
{"email", "expireDate", "level", "hosts"}; GET /test/devices lists the device calls received.
"""
import base64, json, os, struct, sys, zlib
from http.server import BaseHTTPRequestHandler, HTTPServer

ACCOUNTS = json.load(open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "accounts.json")))
paid = {}        # email -> what the test handed: expireDate, level, hosts
devices = []     # the parameters of each registeruuidorupdate3 and eventexit call
version = [0]    # the host list's version, changed each time a test hands a list


def chunk(kind, data):
    return struct.pack(">I", len(data)) + kind + data + struct.pack(">I", zlib.crc32(kind + data))


BLANK_PNG = (b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", 1, 1, 8, 2, 0, 0, 0))
             + chunk(b"IDAT", zlib.compress(b"\0\xff\xff\xff")) + chunk(b"IEND", b""))


def decode(query):
    """The request's parameters: each character was shifted by one, then Base64."""
    plain = "".join(chr(ord(c) - 1) for c in base64.b64decode(query).decode("utf-8"))
    return dict(p.split("=", 1) for p in plain.split("&") if "=" in p)


def with_head(text):
    b64 = base64.b64encode(text.encode("utf-8")).decode()
    return b64[:5] + b64


def api(params):
    email = params.get("email", "")
    valid = email in ACCOUNTS and ACCOUNTS[email] == params.get("password")
    account = paid.get(email) if valid else None
    action = params.get("action")
    if action == "userloginwin":
        return with_head(json.dumps({
            "expireDate": account["expireDate"] if account else "2020-01-01 00:00:00",
            "level": account["level"] if account else 0,
            "isValidUser": 1 if valid else 0,
            "isExpired": 0 if account else 1}))
    if action in ("hostsversionwin", "hostswin"):
        if not account:
            return None
        return str(version[0]) if action == "hostsversionwin" else account["hosts"]
    if action in ("registeruuidorupdate3", "eventexit"):
        devices.append(params)
        return with_head("".join(chr(ord(c) + 1) for c in '{"result":1}'))
    return None


class Handler(BaseHTTPRequestHandler):
    def answer(self, body, kind="text/plain"):
        if body is None:
            self.send_error(403)
            return
        if isinstance(body, str):
            body = body.encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", kind)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        path, _, query = self.path.partition("?")
        if path.endswith("/ss-api.php"):
            self.answer(api(decode(query)))
        elif path.endswith(".png"):
            self.answer(BLANK_PNG, "image/png")
        elif path == "/ip":
            self.answer(self.client_address[0] + "\n")
        elif path == "/test/devices":
            self.answer(json.dumps(devices), "application/json")
        else:
            self.send_error(404)

    def do_POST(self):
        if self.path != "/test/paid":
            return self.send_error(404)
        account = json.loads(self.rfile.read(int(self.headers["Content-Length"])))
        paid[account["email"]] = account
        version[0] += 1
        self.answer("ok")


HTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
