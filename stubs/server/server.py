# Stand-in for TIM's data server, which can't be had here: answers Data's requests on loopback from a data file.
# Usage: python3 server.py PORT DATA_FILE VERSION
import hashlib
import http.server
import json
import struct
import sys
import zlib
from urllib.parse import parse_qs, urlsplit

port, data_file, version = int(sys.argv[1]), sys.argv[2], sys.argv[3]


def chunk(kind, body):
    return struct.pack('>I', len(body)) + kind + body + struct.pack('>I', zlib.crc32(kind + body))


# a blank white 1x1 PNG, the placeholder of every image
BLANK = (b'\x89PNG\r\n\x1a\n' + chunk(b'IHDR', struct.pack('>IIBBBBB', 1, 1, 8, 2, 0, 0, 0))
         + chunk(b'IDAT', zlib.compress(b'\0\xff\xff\xff')) + chunk(b'IEND', b''))


class Handler(http.server.BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'
    disable_nagle_algorithm = True

    def answer(self, code, body, kind='application/json'):
        self.send_response(code)
        self.send_header('Content-Type', kind)
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_POST(self):
        url = urlsplit(self.path)
        form = parse_qs(self.rfile.read(int(self.headers.get('Content-Length', 0))).decode())
        if parse_qs(url.query).get('method') == ['CheckVersion']:
            reply = {'Code': 100, 'Data': [{'version': version, 'link': 'http://downloads.example/getins'}]}
        else:
            raw = open(data_file, 'rb').read()
            digest = hashlib.md5(raw).hexdigest()
            reply = {'Code': 100} if form.get('hash') == [digest] else {'Code': 200, 'Data': {'Hash': digest, 'Data': json.loads(raw)}}
        self.answer(200, json.dumps(reply).encode())

    def do_GET(self):
        path = urlsplit(self.path).path
        if path == '/getins':
            return self.answer(200, ('TIM installer ' + version).encode(), 'application/octet-stream')
        images = {pictogram['image'] for pictogram in json.load(open(data_file))['Pictograms']}
        if path.startswith('/images/') and path.rsplit('/', 1)[-1] in images - {''}:
            return self.answer(200, BLANK, 'image/png')
        self.answer(404, b'')

    def log_message(self, *args):
        pass


http.server.ThreadingHTTPServer(('127.0.0.1', port), Handler).serve_forever()
