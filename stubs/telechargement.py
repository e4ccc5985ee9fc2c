#!/usr/bin/env python3
"""Stand-in du serveur de téléchargement des versions : sert les fichiers d'un dossier par version.

    GET /download.php?v=<version>  ->  le fichier <dossier>/<version>, nommé <version> (Content-Disposition)

    python3 stubs/telechargement.py --port 8543 --dossier <dossier des versions>
"""
import argparse, os
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlparse, parse_qs


def main():
    p = argparse.ArgumentParser()
    p.add_argument("--port", type=int, default=8543)
    p.add_argument("--dossier", required=True)
    a = p.parse_args()

    class Gestionnaire(BaseHTTPRequestHandler):
        def log_message(self, fmt, *args):
            pass

        def do_GET(self):
            url = urlparse(self.path)
            version = os.path.basename(parse_qs(url.query).get("v", [""])[0])
            chemin = os.path.join(a.dossier, version)
            if url.path != "/download.php" or not version or not os.path.isfile(chemin):
                self.send_response(404)
                self.send_header("Content-Length", "0")
                self.end_headers()
                return
            with open(chemin, "rb") as f:
                octets = f.read()
            self.send_response(200)
            self.send_header("Content-Type", "application/octet-stream")
            self.send_header("Content-Disposition", 'attachment; filename="%s"' % version)
            self.send_header("Content-Length", str(len(octets)))
            self.end_headers()
            self.wfile.write(octets)

    ThreadingHTTPServer(("127.0.0.1", a.port), Gestionnaire).serve_forever()


if __name__ == "__main__":
    main()
