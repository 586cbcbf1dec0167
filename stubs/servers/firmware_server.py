#!/usr/bin/env python3
"""Stand-in for the vendor's firmware server (the firmwares-versions API and its file downloads).

FOLDER holds one subfolder per firmware id, each holding that firmware's files.
  GET <any path>?p=<firmware id>  -> JSON [{"version": "<file name without extension>",
                                           "url": "http://HOST:PORT/files/<id>/<file name>"}, ...]
                                     newest first (file names in descending order); [] when none.
  GET /files/<id>/<file name>     -> the file's bytes (404 when absent).
"""
import argparse
import json
import os
import sys
from http.server import HTTPServer, BaseHTTPRequestHandler
from urllib.parse import urlsplit, parse_qs, unquote, quote


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        parts = urlsplit(self.path)
        query = parse_qs(parts.query)
        if "p" in query:
            self.send_list(query["p"][0])
        elif parts.path.startswith("/files/"):
            self.send_file(unquote(parts.path[len("/files/"):]).split("/"))
        else:
            self.send_error(404)

    def send_list(self, firmware_id):
        folder = os.path.join(self.server.folder, firmware_id)
        names = []
        if safe_name(firmware_id) and os.path.isdir(folder):
            names = sorted((n for n in os.listdir(folder) if os.path.isfile(os.path.join(folder, n))), reverse=True)
        host, port = self.server.server_address[:2]
        body = json.dumps([{"version": os.path.splitext(n)[0],
                            "url": "http://%s:%d/files/%s/%s" % (host, port, quote(firmware_id), quote(n))}
                           for n in names]).encode("utf-8")
        self.send_body(body, "application/json")

    def send_file(self, names):
        path = os.path.join(self.server.folder, *names)
        if len(names) != 2 or not all(safe_name(n) for n in names) or not os.path.isfile(path):
            self.send_error(404)
            return
        with open(path, "rb") as f:
            self.send_body(f.read(), "application/octet-stream")

    def send_body(self, body, content_type):
        self.send_response(200)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_error(self, fmt, *args):
        pass  # the request line is logged once by log_request

    def log_message(self, fmt, *args):
        sys.stderr.write("%s - %s\n" % (self.address_string(), fmt % args))


def safe_name(name):
    return name not in ("", ".", "..") and "/" not in name and "\\" not in name


def main():
    parser = argparse.ArgumentParser(description="Stand-in firmware server")
    parser.add_argument("folder")
    parser.add_argument("--host", default="127.0.0.1")
    parser.add_argument("--port", type=int, default=8642)
    args = parser.parse_args()
    server = HTTPServer((args.host, args.port), Handler)
    server.folder = args.folder
    print("Serving %s on http://%s:%d/" % (args.folder, args.host, args.port), flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
