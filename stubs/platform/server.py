#!/usr/bin/env python3
"""Stand-in for the video-conferencing platform's management API.

Holds conference resources in memory: a PATCH of a resource path merges its JSON body into that
resource, a GET of the path returns the resource's JSON. Requests without the Basic credentials
the stand-in was started with answer 401.

  server.py --port 8081 --user admin --password secret
"""
import argparse
import base64
import json
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

resources = {}


class Handler(BaseHTTPRequestHandler):
    def authorized(self):
        expected = "Basic " + base64.b64encode(("%s:%s" % (self.server.user, self.server.password)).encode()).decode()
        if self.headers.get("Authorization") == expected:
            return True
        self.answer(401, {"error": "authentication required"})
        return False

    def answer(self, status, body):
        data = json.dumps(body).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        if self.authorized():
            if self.path in resources:
                self.answer(200, resources[self.path])
            else:
                self.answer(404, {"error": "no such resource"})

    def do_PATCH(self):
        if not self.authorized():
            return
        try:
            changes = json.loads(self.rfile.read(int(self.headers.get("Content-Length", 0))))
        except ValueError:
            self.answer(400, {"error": "the body is not JSON"})
            return
        resources.setdefault(self.path, {}).update(changes)
        print("PATCH %s %s" % (self.path, json.dumps(changes)), flush=True)
        self.answer(202, resources[self.path])


def main():
    parser = argparse.ArgumentParser(description="conferencing platform management API stand-in")
    parser.add_argument("--port", type=int, default=8081)
    parser.add_argument("--user", required=True)
    parser.add_argument("--password", required=True)
    args = parser.parse_args()
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    server.user, server.password = args.user, args.password
    print("platform stand-in on 127.0.0.1:%d" % args.port, flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
