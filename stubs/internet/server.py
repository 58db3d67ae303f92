"""Stand-in for the outside web services that the weather tile and the internet indicator call.

This is a test stand-in used by the start script and by tests. It is an HTTP proxy on
127.0.0.1 (the program reaches it through http_proxy, or a test's WebRequest.DefaultWebProxy)
that accepts CONNECT only to the three hosts below on port 443 and answers every other host
with 502, so the rest of the internet stays unreachable. For those hosts it speaks TLS itself,
with one self-signed certificate for the three names (made and trusted for Mono as in
stubs/licence-service), and answers:
- geocoding-api.open-meteo.com /v1/search: the regional capitals of the Czech Republic with
  their coordinates, looked up by name case-insensitively; an unknown name gets {}.
- api.open-meteo.com /v1/forecast: it has no weather data. The current temperature and
  weather code come from STATE_DIR/weather.json ({"temperature_2m": T, "weather_code": C}),
  written by a test or the person running it, else from DEFAULT_WEATHER. Neither is a
  measurement.
- www.msftconnecttest.com /connecttest.txt: 200 "Microsoft Connect Test".

Usage: python3 server.py STATE_DIR [PORT]    (PORT 0 = pick a free port)

Prints its proxy URL as the first line on stdout.
"""
import importlib.util
import json
import os
import ssl
import sys
import urllib.parse
from http.server import BaseHTTPRequestHandler

_spec = importlib.util.spec_from_file_location("licence_service", os.path.join(
    os.path.dirname(os.path.abspath(__file__)), "..", "licence-service", "server.py"))
licence = importlib.util.module_from_spec(_spec)
_spec.loader.exec_module(licence)

GEOCODING = "geocoding-api.open-meteo.com"
FORECAST = "api.open-meteo.com"
CONNECT_TEST = "www.msftconnecttest.com"
TOWNS = [("Praha", 50.08804, 14.42076), ("Brno", 49.19522, 16.60796),
         ("Ostrava", 49.83465, 18.28204), ("Plzeň", 49.74747, 13.37759),
         ("Liberec", 50.76711, 15.05619), ("Olomouc", 49.59552, 17.25175),
         ("Ústí nad Labem", 50.6607, 14.03227), ("Hradec Králové", 50.20923, 15.83277),
         ("České Budějovice", 48.97447, 14.47434), ("Pardubice", 50.04075, 15.77659),
         ("Zlín", 49.22645, 17.67065), ("Jihlava", 49.3961, 15.59124),
         ("Karlovy Vary", 50.23271, 12.87117)]
DEFAULT_WEATHER = {"temperature_2m": 18.0, "weather_code": 1}
STATE_DIR = "."
CONTEXT = None


class Origin(licence.Handler):
    """The three hosts, spoken to inside a CONNECT tunnel."""

    def do_GET(self):
        url = urllib.parse.urlsplit(self.path)
        query = urllib.parse.parse_qs(url.query)
        host = (self.headers.get("Host") or "").split(":")[0]
        if host == GEOCODING and url.path == "/v1/search":
            name = query.get("name", [""])[0].strip().casefold()
            town = next((t for t in TOWNS if t[0].casefold() == name), None)
            self.send(200, {"results": [{"name": town[0], "latitude": town[1], "longitude": town[2],
                                         "country_code": "CZ"}]} if town else {})
        elif host == FORECAST and url.path == "/v1/forecast" and "latitude" in query and "longitude" in query:
            path = os.path.join(STATE_DIR, "weather.json")
            if os.path.exists(path):
                with open(path, encoding="utf-8") as f:
                    current = json.load(f)
            else:
                current = DEFAULT_WEATHER
            self.send(200, {"current": current})
        elif host == CONNECT_TEST and url.path == "/connecttest.txt":
            self.send(200, b"Microsoft Connect Test", "text/plain")
        else:
            self.send(404, {"error": "not found"})

    def do_POST(self):
        self.send(404, {"error": "not found"})


class Proxy(BaseHTTPRequestHandler):
    timeout = 30

    def log_message(self, format, *args):
        pass

    def do_CONNECT(self):
        host, _, port = self.path.rpartition(":")
        if host not in (GEOCODING, FORECAST, CONNECT_TEST) or port != "443":
            self.send_error(502)
            return
        self.send_response(200, "Connection established")
        self.end_headers()
        self.close_connection = True
        tls = CONTEXT.wrap_socket(self.connection, server_side=True, do_handshake_on_connect=False)
        try:
            Origin(tls, self.client_address, self.server)
        finally:
            tls.close()


def main():
    global STATE_DIR, CONTEXT
    STATE_DIR, port = licence.arguments()
    CONTEXT = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    CONTEXT.load_cert_chain(*licence.make_cert(STATE_DIR, (GEOCODING, FORECAST, CONNECT_TEST)))
    server = licence.Server(("127.0.0.1", port), Proxy)
    print(f"http://localhost:{server.server_address[1]}", flush=True)
    licence.serve(server)


if __name__ == "__main__":
    main()
