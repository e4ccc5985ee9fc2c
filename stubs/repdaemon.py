#!/usr/bin/env python3
"""Stand-in du service de réplication (un serveur qui commande d'autres machines : il n'est pas refait).

Partie API web (/api/Core) : la file d'impression fait le travail réel (un porteur par clé d'imprimante,
premier arrivé premier servi, durée de vie d'un ticket prolongée par l'interrogation et le renouvellement,
la libération passe l'imprimante au suivant, un ticket inconnu ou expiré répond Perdu) ; une route d'envoi
de flux (Service/AppLogPropagate, gardé) et une de réception (Service/DownloadAppLogs, qui le rend) ; les
en-têtes X-API-Key / X-API-Token sont contrôlés quand ils sont présents ; une erreur répond {"Message": ...}.
Routes /service/<nom>/stop et /start : tiennent lieu du gestionnaire de services, notés dans /service/journal.

Port de réplication (--port-rep) : trames « longueur sur 4 octets + JSON » ; « hello » est accepté,
« serverinfos » répond le certificat de test du service (repdaemon-cert.b64, DER en base 64).
Avec --port-tls, la même API est aussi servie en https, avec le certificat et la clé PEM de --tls.

    python3 stubs/repdaemon.py --port 8540 [--port-rep 8550] [--cle uid/secret] [--jeton JETON]
        [--port-tls 8544 --tls CERTIFICAT CLE]
"""
import argparse, json, os, socketserver, ssl, struct, threading, time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlparse, parse_qs

TTL_DEFAUT_MS = 60000


class FileImpression:
    def __init__(self):
        self.verrou = threading.Lock()
        self.tickets = {}   # no -> ticket
        self.files = {}     # cle -> [no, ...] ; le premier porte l'imprimante
        self.prochain = 1

    def purger(self):
        maintenant = time.time()
        for no, t in list(self.tickets.items()):
            if t["expire"] <= maintenant:
                self.retirer(no)

    def retirer(self, no):
        t = self.tickets.pop(no, None)
        if t is None:
            return False
        self.files[t["Cle"]].remove(no)
        if not self.files[t["Cle"]]:
            del self.files[t["Cle"]]
        return True

    def info(self, no):
        t = self.tickets.get(no)
        if t is None:
            return {"NoTicket": no, "Etat": "Perdu", "Position": 0}
        file = self.files[t["Cle"]]
        rang = file.index(no)
        return {"NoTicket": no, "Etat": "Accorde" if rang == 0 else "EnAttente", "Position": rang + 1,
                "PorteurActuel": self.tickets[file[0]]["Porteur"], "Cle": t["Cle"], "CleLibelle": t["CleLibelle"],
                "Porteur": t["Porteur"], "Titre": t["Titre"],
                "ExpireDansMs": max(0, int((t["expire"] - time.time()) * 1000))}

    def prolonger(self, no, ttl):
        t = self.tickets.get(no)
        if t is not None:
            t["expire"] = time.time() + (ttl if ttl > 0 else t["ttl"]) / 1000.0


class Gestionnaire(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"
    file = FileImpression()
    cles, jetons = set(), set()
    journal_recu = b""
    services = []

    def log_message(self, fmt, *args):
        pass

    def repondre(self, code, corps, brut=None):
        octets = brut if brut is not None else json.dumps(corps).encode("utf-8")
        self.send_response(code)
        self.send_header("Content-Type", "application/octet-stream" if brut is not None else "application/json")
        self.send_header("Content-Length", str(len(octets)))
        self.end_headers()
        self.wfile.write(octets)

    def lire_corps(self):
        if (self.headers.get("Transfer-Encoding") or "").lower() == "chunked":
            morceaux = []
            while True:
                taille = int(self.rfile.readline().split(b";")[0].strip() or b"0", 16)
                if taille == 0:
                    self.rfile.readline()
                    return b"".join(morceaux)
                morceaux.append(self.rfile.read(taille))
                self.rfile.readline()
        n = int(self.headers.get("Content-Length") or 0)
        return self.rfile.read(n) if n else b""

    def do_GET(self): self.traiter("GET")
    def do_POST(self): self.traiter("POST")

    def traiter(self, methode):
        url = urlparse(self.path)
        q = {k: v[0] for k, v in parse_qs(url.query).items()}
        corps = self.lire_corps()
        cle, jeton = self.headers.get("X-API-Key"), self.headers.get("X-API-Token")
        if (cle is not None and cle not in self.cles) or (jeton is not None and jeton not in self.jetons):
            return self.repondre(401, {"Message": "Identifiants refusés"})
        route = url.path.rstrip("/")
        if route.startswith("/api/Core/PrintQueue/"):
            with self.file.verrou:
                self.file.purger()
                code, reponse = self.file_impression(methode, route[len("/api/Core/PrintQueue/"):], q, corps)
            return self.repondre(code, reponse)
        if route == "/api/Core/Service/AppLogPropagate" and methode == "POST":
            Gestionnaire.journal_recu = corps
            return self.repondre(200, "%d octets reçus" % len(corps))
        if route == "/api/Core/Service/DownloadAppLogs" and methode == "GET":
            return self.repondre(200, None, Gestionnaire.journal_recu)
        if route == "/service/journal" and methode == "GET":
            return self.repondre(200, Gestionnaire.services)
        if route.startswith("/service/") and methode == "POST":
            Gestionnaire.services.append(route[len("/service/"):])
            return self.repondre(200, True)
        return self.repondre(404, {"Message": "Route inconnue : %s %s" % (methode, route)})

    def file_impression(self, methode, action, q, corps):
        f = self.file
        if action == "Ticket" and methode == "POST":
            d = json.loads(corps or b"{}")
            if not d.get("Cle"):
                return 400, {"Message": "Clé d'imprimante absente"}
            no = f.prochain
            f.prochain += 1
            ttl = d.get("TtlMs") or TTL_DEFAUT_MS
            f.tickets[no] = {"Cle": d["Cle"], "CleLibelle": d.get("CleLibelle"), "Porteur": d.get("Porteur"),
                             "Titre": d.get("Titre"), "ttl": ttl, "expire": time.time() + ttl / 1000.0}
            f.files.setdefault(d["Cle"], []).append(no)
            return 200, f.info(no)
        if action == "Ticket" and methode == "GET":
            no = int(q.get("noTicket", 0))
            f.prolonger(no, 0)
            return 200, f.info(no)
        if action == "Renew" and methode == "POST":
            no = int(q.get("noTicket", 0))
            f.prolonger(no, int(q.get("ttlMs", 0)))
            return 200, f.info(no)
        if action == "Release" and methode == "POST":
            return 200, f.retirer(int(q.get("noTicket", 0)))
        if action == "All" and methode == "GET":
            tous = [f.info(no) for c in sorted(f.files) for no in f.files[c] if q.get("cle") in (None, c)]
            return 200, tous
        return 404, {"Message": "Route inconnue : PrintQueue/%s" % action}


class Replication(socketserver.BaseRequestHandler):
    """Port de réplication : une réponse par trame reçue."""
    certificat = open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "repdaemon-cert.b64")).read().strip()

    def lire(self, n):
        donnees = b""
        while len(donnees) < n:
            m = self.request.recv(n - len(donnees))
            if not m:
                raise EOFError
            donnees += m
        return donnees

    def handle(self):
        try:
            while True:
                requete = json.loads(self.lire(struct.unpack(">i", self.lire(4))[0]))
                if requete.get("commande") == "hello":
                    reponse = {"code": "GlobalOK", "donnees": []}
                elif requete.get("commande") == "serverinfos":
                    xml = ('<?xml version="1.0"?><RepServerInfos><Nom>Service TLR de test</Nom>'
                           '<PEMCertificate>%s</PEMCertificate></RepServerInfos>' % self.certificat)
                    reponse = {"code": "GlobalOK", "donnees": [xml]}
                else:
                    reponse = {"code": "GlobalError", "donnees": ["commande inconnue : %s" % requete.get("commande")]}
                octets = json.dumps(reponse).encode("utf-8")
                self.request.sendall(struct.pack(">i", len(octets)) + octets)
        except EOFError:
            pass


def main():
    p = argparse.ArgumentParser()
    p.add_argument("--port", type=int, default=8540)
    p.add_argument("--port-rep", type=int, default=0, help="port de réplication (0 : fermé)")
    p.add_argument("--cle", action="append", default=[], help="clé d'API acceptée, uid/secret")
    p.add_argument("--jeton", action="append", default=[], help="jeton de session accepté")
    p.add_argument("--port-tls", type=int, default=0, help="port de l'API en https (0 : fermé)")
    p.add_argument("--tls", nargs=2, metavar=("CERTIFICAT", "CLE"), help="certificat et clé PEM du https")
    a = p.parse_args()
    Gestionnaire.cles, Gestionnaire.jetons = set(a.cle), set(a.jeton)
    if a.port_rep:
        socketserver.ThreadingTCPServer.allow_reuse_address = True
        rep = socketserver.ThreadingTCPServer(("127.0.0.1", a.port_rep), Replication)
        threading.Thread(target=rep.serve_forever, daemon=True).start()
    if a.port_tls:
        https = ThreadingHTTPServer(("127.0.0.1", a.port_tls), Gestionnaire)
        contexte = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
        contexte.load_cert_chain(*a.tls)
        https.socket = contexte.wrap_socket(https.socket, server_side=True)
        threading.Thread(target=https.serve_forever, daemon=True).start()
    ThreadingHTTPServer(("127.0.0.1", a.port), Gestionnaire).serve_forever()


if __name__ == "__main__":
    main()
