"""Stand-in for the vendor's licence, payment, update and feedback service.

This is a test stand-in used by the start script and by tests. It is a billing
stand-in only: it never confirms a payment and never issues a receipt, because
receipts need the vendor's signing key, which is not here. It holds no signed
release, so it never offers an update. The feedback outbox file
(STATE_DIR/outbox.jsonl) stands for the mail service.

Usage: python3 server.py STATE_DIR [PORT]    (PORT 0 = pick a free port)

Serves HTTPS on 127.0.0.1 with a self-signed certificate for localhost, writes
its URL to <data>/VelneRa/VelneNo/license-api-url.txt and prints it as the
first line on stdout.
"""
import datetime
import json
import os
import re
import secrets
import shutil
import signal
import ssl
import subprocess
import sys
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

ORDERS = {}
OUTBOX_LOCK = threading.Lock()
STATE_DIR = "."
BASE_URL = ""


def make_cert(state_dir, names=("localhost",)):
    cert = os.path.join(state_dir, "cert.pem")
    key = os.path.join(state_dir, "key.pem")
    if not os.path.exists(cert):
        subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes",
                        "-days", "3650", "-subj", "/CN=" + names[0],
                        "-addext", "subjectAltName=" + ",".join("DNS:" + n for n in names),
                        "-keyout", key, "-out", cert],
                       check=True, stdout=subprocess.DEVNULL, stderr=subprocess.DEVNULL)
        if shutil.which("cert-sync"):
            try:
                subprocess.run(["cert-sync", "--user", cert],
                               stdout=subprocess.DEVNULL, stderr=subprocess.DEVNULL)
            except OSError:
                pass
    return cert, key


class Server(ThreadingHTTPServer):
    def handle_error(self, request, client_address):
        if not isinstance(sys.exc_info()[1], OSError):  # TLS and socket errors stay quiet
            super().handle_error(request, client_address)


class Handler(BaseHTTPRequestHandler):
    timeout = 30

    def setup(self):
        super().setup()
        self.request.do_handshake()  # in the request thread, so a slow client blocks no one

    def log_message(self, format, *args):
        pass

    def send(self, code, body, ctype="application/json; charset=utf-8"):
        if not isinstance(body, bytes):
            body = json.dumps(body, ensure_ascii=False).encode("utf-8")
        self.send_response(code)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def body(self):
        try:
            length = int(self.headers.get("Content-Length") or 0)
            data = json.loads(self.rfile.read(length)) if length > 0 else {}
            return data if isinstance(data, dict) else {}
        except (ValueError, UnicodeDecodeError):
            return {}

    def order(self, order_id):
        order = ORDERS.get(order_id)
        if order is None:
            self.send(404, {"error": "Objednávka neexistuje."})
        elif not secrets.compare_digest(self.headers.get("X-Order-Token", "").encode(),
                                        order["order_token"].encode()):
            self.send(403, {"error": "Neplatný token objednávky."})
        else:
            self.send(200, {"order_id": order_id, "status": order["status"]})

    def do_GET(self):
        path = self.path.split("?", 1)[0]
        if path == "/health":
            self.send(200, {"status": "ok"})
        elif path == "/api/updates/latest":
            self.send(200, {"available": False})
        elif m := re.fullmatch(r"/checkout/([0-9a-f]+)", path):
            if m.group(1) not in ORDERS:
                self.send(404, {"error": "not found"})
            else:
                page = ("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Test</title>"
                        "</head><body><p>This is a test stand-in for the payment service. "
                        "No payment can be made here.</p></body></html>")
                self.send(200, page.encode("utf-8"), "text/html; charset=utf-8")
        elif m := re.fullmatch(r"/api/orders/([0-9a-f]+)", path):
            self.order(m.group(1))
        else:
            self.send(404, {"error": "not found"})

    def do_POST(self):
        path = self.path.split("?", 1)[0]
        data = self.body()
        if path == "/api/orders":
            if not str(data.get("email") or "").strip():
                return self.send(400, {"error": "Chybí e-mail."})
            order_id = secrets.token_hex(8)
            token = secrets.token_urlsafe(16)
            ORDERS[order_id] = {"order_token": token, "status": "PENDING",
                                "email": data["email"], "device_id": data.get("device_id")}
            self.send(200, {"order_id": order_id, "order_token": token,
                            "checkout_url": f"{BASE_URL}/checkout/{order_id}",
                            "status": "PENDING"})
        elif m := re.fullmatch(r"/api/orders/([0-9a-f]+)/refresh", path):
            self.order(m.group(1))
        elif path == "/api/licenses/redeem":
            self.send(400, {"error": "Licenci nelze ověřit."})
        elif path == "/api/feedback":
            if not str(data.get("message") or "").strip():
                return self.send(400, {"error": "Chybí text zprávy."})
            line = {"time": datetime.datetime.now(datetime.timezone.utc).isoformat(),
                    "kind": data.get("kind"), "message": data.get("message"),
                    "email": data.get("email"), "version": data.get("version")}
            with OUTBOX_LOCK, open(os.path.join(STATE_DIR, "outbox.jsonl"), "a",
                                   encoding="utf-8") as f:
                f.write(json.dumps(line, ensure_ascii=False) + "\n")
            self.send(200, {"status": "sent"})
        else:
            self.send(404, {"error": "not found"})


def arguments():
    """STATE_DIR (made if missing) and PORT from the command line."""
    if len(sys.argv) not in (2, 3):
        sys.exit("usage: python3 server.py STATE_DIR [PORT]")
    state_dir = os.path.abspath(sys.argv[1])
    os.makedirs(state_dir, exist_ok=True)
    return state_dir, int(sys.argv[2]) if len(sys.argv) == 3 else 0


def serve(server):
    """Serves until SIGTERM or Ctrl+C."""
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    try:
        server.serve_forever()
    except (KeyboardInterrupt, SystemExit):
        pass
    finally:
        server.server_close()


def main():
    global STATE_DIR, BASE_URL
    STATE_DIR, port = arguments()
    cert, key = make_cert(STATE_DIR)
    server = Server(("127.0.0.1", port), Handler)
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(cert, key)
    server.socket = context.wrap_socket(server.socket, server_side=True,
                                        do_handshake_on_connect=False)
    BASE_URL = f"https://localhost:{server.server_address[1]}"

    data_home = os.environ.get("XDG_DATA_HOME") or os.path.expanduser("~/.local/share")
    data_dir = os.path.join(data_home, "VelneRa", "VelneNo")
    os.makedirs(data_dir, exist_ok=True)
    with open(os.path.join(data_dir, "license-api-url.txt"), "w", encoding="utf-8") as f:
        f.write(BASE_URL)
    print(BASE_URL, flush=True)

    serve(server)


if __name__ == "__main__":
    main()
