#!/usr/bin/env python3
"""Stand-in du service marketing Splio (API REST v3) : petit serveur qui garde ses données en mémoire.

Il n'est pas le service : il fait le travail réel des routes qu'appelle le client SplioUIAPI
(authentification par clé d'API, contacts par id ou e-mail avec champs et listes, abonnement
aux listes, magasins, produits, commandes, listes). Données de départ : un fichier JSON.

    python3 stubs/splio.py --port 8542 --data stubs/splio.json
"""
import argparse, json, re, secrets, threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import unquote

# collection -> champ qui sert de clé en plus de l'id
CLES = {"contacts": "email", "stores": "external_id", "products": "external_id", "orders": "external_id"}


class Gestionnaire(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"
    verrou = threading.Lock()
    donnees = {}
    jetons = set()
    prochain_id = [20000]

    def log_message(self, fmt, *args):
        pass

    def repondre(self, code, corps):
        octets = json.dumps(corps).encode("utf-8")
        self.send_response(code)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(octets)))
        self.end_headers()
        self.wfile.write(octets)

    def lire_corps(self):
        n = int(self.headers.get("Content-Length") or 0)
        return json.loads(self.rfile.read(n).decode("utf-8")) if n else {}

    def do_GET(self): self.traiter("GET")
    def do_POST(self): self.traiter("POST")
    def do_PATCH(self): self.traiter("PATCH")

    def traiter(self, methode):
        try:
            corps = self.lire_corps()
        except ValueError:
            return self.repondre(400, {"message": "JSON invalide"})
        with self.verrou:
            code, reponse = self.router(methode, unquote(self.path.split("?")[0].rstrip("/")), corps)
        self.repondre(code, reponse)

    def trouver(self, collection, cle):
        for o in self.donnees[collection]:
            if str(o.get("id")) == cle or o.get(CLES[collection]) == cle:
                return o
        return None

    def router(self, methode, chemin, corps):
        if chemin == "/authenticate" and methode == "POST":
            if corps.get("api_key") != self.donnees["api_key"]:
                return 401, {"message": "clé d'API refusée"}
            jeton = secrets.token_hex(16)
            self.jetons.add(jeton)
            return 200, {"token": jeton}
        if (self.headers.get("Authorization") or "")[7:] not in self.jetons:
            return 401, {"message": "jeton absent ou invalide"}
        if chemin == "/data/lists" and methode == "GET":
            return 200, {"elements": self.donnees["lists"], "count_element": len(self.donnees["lists"])}
        m = re.fullmatch(r"/data/contacts/([^/]+)/lists/subscribe", chemin)
        if m and methode == "POST":
            contact = self.trouver("contacts", m.group(1))
            if contact is None:
                return 404, {"message": "contact inconnu"}
            connues = {str(l["id"]) for l in self.donnees["lists"]}
            for i in corps.get("list_ids") or []:
                if str(i) not in connues:
                    return 400, {"message": "liste inconnue : %s" % i}
                if str(i) not in [l["id"] for l in contact.setdefault("lists", [])]:
                    contact["lists"].append({"id": str(i)})
            return 200, contact
        m = re.fullmatch(r"/data/(contacts|stores|products|orders)(?:/([^/]+))?", chemin)
        if not m:
            return 404, {"message": "route inconnue"}
        collection, cle = m.group(1), m.group(2)
        if cle is None and methode == "POST":
            unique = corps.get(CLES[collection])
            if unique and self.trouver(collection, unique):
                return 409, {"message": "%s déjà présent : %s" % (collection, unique)}
            self.prochain_id[0] += 1
            objet = dict(corps, id=self.prochain_id[0])
            self.donnees[collection].append(objet)
            return 201, objet
        objet = self.trouver(collection, cle) if cle else None
        if objet is None:
            return 404, {"message": "introuvable : %s" % cle}
        if methode == "GET":
            return 200, objet
        if methode == "PATCH":
            objet.update({k: v for k, v in corps.items() if k != "id"})
            return 200, objet
        return 405, {"message": "méthode refusée"}


def main():
    p = argparse.ArgumentParser()
    p.add_argument("--port", type=int, default=8542)
    p.add_argument("--data", required=True)
    a = p.parse_args()
    with open(a.data, encoding="utf-8") as f:
        Gestionnaire.donnees = json.load(f)
    for c in CLES:
        Gestionnaire.donnees.setdefault(c, [])
    ThreadingHTTPServer(("127.0.0.1", a.port), Gestionnaire).serve_forever()


if __name__ == "__main__":
    main()
