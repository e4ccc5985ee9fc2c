#!/usr/bin/env python3
"""Stand-in de l'imprimante d'étiquettes Eltron (un appareil) : écoute en TCP comme une imprimante
réseau et ajoute au fichier donné tout ce qu'elle reçoit (le langage Eltron EPL2, tel quel).

    python3 stubs/imprimante.py --port 9100 --fichier /tmp/imprimante.epl
"""
import argparse, socketserver, threading

verrou = threading.Lock()


def main():
    p = argparse.ArgumentParser()
    p.add_argument("--port", type=int, default=9100)
    p.add_argument("--fichier", required=True)
    a = p.parse_args()

    class Reception(socketserver.BaseRequestHandler):
        def handle(self):
            morceaux = []
            while True:
                m = self.request.recv(65536)
                if not m:
                    break
                morceaux.append(m)
            with verrou, open(a.fichier, "ab") as f:
                f.write(b"".join(morceaux))

    socketserver.ThreadingTCPServer.allow_reuse_address = True
    socketserver.ThreadingTCPServer(("127.0.0.1", a.port), Reception).serve_forever()


if __name__ == "__main__":
    main()
