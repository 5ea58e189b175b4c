"""Stand-in for the SMS gateway's HTTP API, which this machine cannot reach.

The site's FastCGI server runs with http_proxy pointing here, so the code's request for the gateway's
`/http/sendmsg?...&to=...&text=...` arrives as a proxy request. Each message is recorded as one line
`to<TAB>text` in the log file; the answer, the message's id, comes at once and the connection is closed.
Usage: python3 stubs/sms_gateway.py PORT LOGFILE
"""
import itertools
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs, urlsplit

message_ids = itertools.count(1)


class Gateway(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        query = parse_qs(url.query)
        if not url.path.endswith('/sendmsg') or 'to' not in query or 'text' not in query:
            self.send_error(400, 'sendmsg needs to and text')
            return
        with open(sys.argv[2], 'a') as log:
            log.write(query['to'][0] + '\t' + query['text'][0] + '\n')
        body = ('ID: %d\n' % next(message_ids)).encode()
        self.send_response(200)
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)


HTTPServer(('127.0.0.1', int(sys.argv[1])), Gateway).serve_forever()
