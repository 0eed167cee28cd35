#!/usr/bin/env python3
# Stand-in for the cloud storage service, which cannot be reached here. It serves the one call the
# program makes, UploadObject's resumable upload: a POST starts it, PUTs carry the data, and the
# object is kept as the file FOLDER/<bucket>/<object name>; the reply holds the data's crc32c.
# Start: python3 stubs/gcs.py PORT FOLDER (on 127.0.0.1; PORT 0 takes a free port), then point the
# program at it with STORAGE_EMULATOR_HOST=localhost:PORT. It prints the port it listens on.
import base64, gzip, json, os, struct, sys, urllib.parse, uuid
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

CRC32C_TABLE = []
for n in range(256):
    for _ in range(8):
        n = (n >> 1) ^ (0x82F63B78 if n & 1 else 0)
    CRC32C_TABLE.append(n)

def crc32c(data):
    crc = 0xFFFFFFFF
    for b in data:
        crc = CRC32C_TABLE[(crc ^ b) & 0xFF] ^ (crc >> 8)
    return crc ^ 0xFFFFFFFF

uploads = {}  # upload id -> [bucket, object name, data so far]

class Handler(BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'

    def body(self):
        data = self.rfile.read(int(self.headers.get('Content-Length', 0)))
        return gzip.decompress(data) if self.headers.get('Content-Encoding') == 'gzip' else data

    def reply(self, code, obj, **headers):
        data = json.dumps(obj).encode()
        self.send_response(code)
        for key, value in headers.items():
            self.send_header(key, value)
        self.send_header('Content-Type', 'application/json')
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_POST(self):
        # /upload/storage/v1/b/<bucket>/o?uploadType=resumable, the object's metadata as the body
        url = urllib.parse.urlsplit(self.path)
        bucket = urllib.parse.unquote(url.path.split('/')[5])
        name = json.loads(self.body())['name']
        upload_id = uuid.uuid4().hex
        uploads[upload_id] = [bucket, name, b'']
        location = 'http://%s%s?uploadType=resumable&upload_id=%s' % (self.headers['Host'], url.path, upload_id)
        self.reply(200, {}, Location=location)

    def do_PUT(self):
        upload_id = urllib.parse.parse_qs(urllib.parse.urlsplit(self.path).query)['upload_id'][0]
        upload = uploads[upload_id]
        upload[2] += self.body()
        bucket, name, data = upload
        # Content-Range: bytes FIRST-LAST/TOTAL, with * for a total not yet known
        if self.headers.get('Content-Range', '').rpartition('/')[2] != str(len(data)):
            self.reply(308, {}, Range='bytes=0-%d' % (len(data) - 1))
            return
        del uploads[upload_id]
        # Empty parts are dropped, so a leading or doubled slash stays inside FOLDER.
        path = os.path.join(FOLDER, bucket, *[part for part in name.split('/') if part])
        os.makedirs(os.path.dirname(path), exist_ok=True)
        with open(path, 'wb') as f:
            f.write(data)
        crc = base64.b64encode(struct.pack('>I', crc32c(data))).decode()
        self.reply(200, {'kind': 'storage#object', 'bucket': bucket, 'name': name, 'size': str(len(data)), 'crc32c': crc})

if __name__ == '__main__':
    FOLDER = sys.argv[2]
    server = ThreadingHTTPServer(('127.0.0.1', int(sys.argv[1])), Handler)
    print(server.server_address[1], flush=True)
    server.serve_forever()
