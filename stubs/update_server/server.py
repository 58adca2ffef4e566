#!/usr/bin/env python3
# Stand-in for the vendor's HTTPS update server: serves ./www over TLS on 127.0.0.1.
import argparse, functools, os, ssl
from http.server import SimpleHTTPRequestHandler, ThreadingHTTPServer

def main():
    ap = argparse.ArgumentParser(description="Stand-in update server (HTTPS, static files from www/)")
    ap.add_argument("--port", type=int, default=443)
    ap.add_argument("--cert", required=True)
    ap.add_argument("--key", required=True)
    a = ap.parse_args()
    www = os.path.join(os.path.dirname(os.path.abspath(__file__)), "www")
    handler = functools.partial(SimpleHTTPRequestHandler, directory=www)
    ThreadingHTTPServer.allow_reuse_address = True
    httpd = ThreadingHTTPServer(("127.0.0.1", a.port), handler)
    ctx = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    ctx.load_cert_chain(a.cert, a.key)
    httpd.socket = ctx.wrap_socket(httpd.socket, server_side=True)
    print("stand-in update server on https://127.0.0.1:%d serving %s" % (a.port, www), flush=True)
    httpd.serve_forever()

if __name__ == "__main__":
    main()
