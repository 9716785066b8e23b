"""Stand-in for the messaging platform's provider API (UmgApiHostPort and the PoolNodeRouting nodes).

GET or POST /provider/api?type=inbound|report&...: the hex msg (query, or POST body msg=<hex>) is
decoded with the platform's encoding (4 hex digits per UTF-16 unit); type, port, parameters and
text are recorded and the answer is 200 "OK". A missing msgId or an unknown type gets 400.
Usage: umg.py <record file> <port> [<port> ...]
"""
import sys
from urllib.parse import parse_qsl, urlsplit

from stubbase import StubHandler, serve


class UmgHandler(StubHandler):
    def do_GET(self):
        self.provider_api(b'')

    def do_POST(self):
        self.provider_api(self.body())

    def provider_api(self, body):
        url = urlsplit(self.path)
        params = dict(parse_qsl(url.query, keep_blank_values=True))
        params.update(parse_qsl(body.decode('utf-8'), keep_blank_values=True))
        if url.path != '/provider/api' or params.get('type') not in ('inbound', 'report') or not params.get('msgId'):
            return self.answer(400, 'ERROR bad request', 'text/plain')
        text = bytes.fromhex(params.get('msg', '')).decode('utf-16-be', 'surrogatepass')
        self.record(type=params['type'], port=self.server.server_address[1], method=self.command,
                    params=params, text=text)
        self.answer(200, 'OK', 'text/plain')


if __name__ == '__main__':
    serve(UmgHandler, sys.argv[1], [int(p) for p in sys.argv[2:]])
