"""Shared part of the stand-ins in stubs/: the record file (one JSON object a line) and the
threaded HTTP servers on 127.0.0.1."""
import json
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

_lock = threading.Lock()


class StubHandler(BaseHTTPRequestHandler):
    record_file = None

    def body(self):
        return self.rfile.read(int(self.headers.get('Content-Length') or 0))

    def record(self, **entry):
        with _lock, open(self.record_file, 'a', encoding='utf-8') as f:
            f.write(json.dumps(entry) + '\n')

    def answer(self, status, body, content_type='application/json', headers=()):
        data = (body if isinstance(body, str) else json.dumps(body)).encode('utf-8')
        self.send_response(status)
        self.send_header('Content-Type', content_type)
        self.send_header('Content-Length', str(len(data)))
        for name, value in headers:
            self.send_header(name, value)
        self.end_headers()
        self.wfile.write(data)

    def log_message(self, *args):
        pass


def serve(handler, record_file, ports):
    handler.record_file = record_file
    servers = [ThreadingHTTPServer(('127.0.0.1', port), handler) for port in ports]
    for server in servers[1:]:
        threading.Thread(target=server.serve_forever, daemon=True).start()
    servers[0].serve_forever()
