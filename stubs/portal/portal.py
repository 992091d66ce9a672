# Stand-in for the game portal's posts endpoint (/wp-json/wp/v2/posts): serves the posts in
# posts.json in the endpoint's JSON shape, honouring per_page, over HTTPS on 127.0.0.1:443 with the
# certificate and key given as arguments. portal.sh sets up the host name and trust first.
import json
import ssl
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from pathlib import Path
from urllib.parse import parse_qs, urlsplit

POSTS = json.loads(Path(__file__).with_name("posts.json").read_text(encoding="utf-8"))


class Portal(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        if url.path.rstrip("/") != "/wp-json/wp/v2/posts":
            return self.send_error(404)
        per_page = parse_qs(url.query).get("per_page", ["10"])[0]
        if not per_page.isdigit() or not 1 <= int(per_page) <= 100:
            return self.send_error(400, "per_page must be between 1 and 100")
        body = json.dumps(POSTS[: int(per_page)]).encode()
        self.send_response(200)
        self.send_header("Content-Type", "application/json; charset=UTF-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


server = ThreadingHTTPServer(("127.0.0.1", 443), Portal)
context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
context.load_cert_chain(sys.argv[1], sys.argv[2])
server.socket = context.wrap_socket(server.socket, server_side=True)
server.serve_forever()
