#!/usr/bin/env python3
"""Stand-in for the R2 bucket and the manifest's host: a loopback HTTP server (standard library only).

GET /<path> answers the file ROOT/<path>. A path ending in .zip, where ROOT/<path less .zip> is a folder,
answers a zip of that folder's contents, built on the fly. The query (a presigned URL's signature) is ignored.
So with the sample data in stubs/r2: /manifest.json, /solravan-mods/mods/<mod>.zip, /launcher/SolraVan.zip.
"""
import argparse
import io
import os
import zipfile
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import unquote, urlsplit


def zip_folder(folder):
    buffer = io.BytesIO()
    with zipfile.ZipFile(buffer, "w", zipfile.ZIP_DEFLATED) as archive:
        for parent, _, files in os.walk(folder):
            for name in sorted(files):
                path = os.path.join(parent, name)
                archive.write(path, os.path.relpath(path, folder))
    return buffer.getvalue()


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        path = os.path.join(self.server.root, unquote(urlsplit(self.path).path).lstrip("/"))
        if os.path.isfile(path):
            with open(path, "rb") as file:
                body = file.read()
        elif path.endswith(".zip") and os.path.isdir(path[:-4]):
            body = zip_folder(path[:-4])
        else:
            self.send_error(404)
            return
        self.send_response(200)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == "__main__":
    parser = argparse.ArgumentParser()
    parser.add_argument("--port", type=int, default=8765)
    parser.add_argument("--root", default=os.path.join(os.path.dirname(os.path.abspath(__file__)), "r2"))
    args = parser.parse_args()
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    server.root = args.root
    print(f"R2 stand-in on http://127.0.0.1:{args.port}/ serving {args.root}", flush=True)
    server.serve_forever()
