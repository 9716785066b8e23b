"""Stand-in for the SMS provider's REST API that DefaultProviderUrl names.

POST <base>/submit/{shortid}/{from}/{actor}/{trid} with the submit JSON (ScmJsonSmsSubmit):
each recipient gets a new recipient transaction id, the answer is 202 with a ScmJsonState;
without recipients or msg, or with a recipient that is not "+" and digits, the answer is 400. Every request is recorded.
Usage: provider.py <port> <record file>
"""
import base64
import json
import re
import sys
import uuid
from urllib.parse import unquote

from stubbase import StubHandler, serve


def state(code, message, properties):
    return {'statusCode': code, 'statusDetails': '', 'statusMessage': message, 'properties': properties}


class ProviderHandler(StubHandler):
    def do_POST(self):
        parts = [unquote(p) for p in self.path.split('/')]
        body = self.body()
        if len(parts) < 6 or parts[-5] != 'submit':
            return self.answer(404, state(404, 'unknown path', []))
        auth = self.headers.get('Authorization', '')
        user = base64.b64decode(auth[6:]).decode().split(':')[0] if auth.startswith('Basic ') else ''
        try:
            submit = json.loads(body)
        except ValueError:
            submit = {}
        self.record(base='/'.join(parts[:-5]), shortid=parts[-4], **{'from': parts[-3]}, actor=parts[-2],
                    trid=parts[-1], user=user, submit=submit)
        recipients = submit.get('recipients') or []
        if not recipients or not submit.get('msg') or not all(re.fullmatch(r'\+\d+', r) for r in recipients):
            return self.answer(400, state(400, 'valid recipients and msg required', []))
        properties = [{'MSISDN': r, 'recipientTrId': uuid.uuid4().hex, 'statusCode': 202,
                       'statusDetails': '', 'statusMessage': 'accepted'} for r in recipients]
        self.answer(202, state(202, 'accepted', properties))


if __name__ == '__main__':
    serve(ProviderHandler, sys.argv[2], [int(sys.argv[1])])
