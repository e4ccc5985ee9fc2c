#!/usr/bin/env python3
"""Stand-in du service de fidélité Avomark (REST, JSON) : petit serveur qui garde ses données en mémoire.

Il n'est pas le service : il fait le travail réel des routes qu'appelle le client AvomarkApi
(jetons à rotation, clients et cartes, ventes, bons). Données de départ (terminal, comptes,
opérations, lot de cartes, bons) : un fichier JSON donné au lancement.

    python3 stubs/avomark.py --port 8541 --data stubs/avomark.json
"""
import argparse, json, re, secrets, threading, time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlparse, parse_qs, unquote

CHAMPS_CLIENT = {"code", "civility", "lastname", "firstname", "email", "mobile", "phone", "dayBirthday",
                 "monthBirthday", "yearBirthday", "emailAuthorized", "smsAuthorized", "isActive", "noFidelity",
                 "rgpd", "createdDate", "address"}
CHAMPS_ADRESSE = {"address1", "address2", "address3", "zipcode", "city", "country", "countryIso"}


class Etat:
    def __init__(self, donnees):
        self.verrou = threading.Lock()
        self.duree_jeton = donnees.get("tokenLifetime", 3600)
        self.comptes = {c["login"]: c["password"] for c in donnees.get("accounts", [])}
        self.terminal = donnees.get("terminal", {})
        self.terminal_amorce = False
        self.shops = donnees.get("shops", [])
        self.operations = donnees.get("operations", [])
        self.lot = dict(donnees.get("cardLot", {"prefix": "9250", "next": 1, "open": True}))
        self.acces = {}        # jeton d'accès -> échéance
        self.renouvellement = set(donnees.get("refreshTokens", []))
        self.clients = {}      # id -> fiche
        self.cartes = {}       # numéro -> id client (ou None)
        self.ventes = {}       # carte -> {receipt: vente}
        self.prochain_client = 1000
        self.prochaine_vente = 1
        for c in donnees.get("cards", []):
            self.cartes[c] = None
        for c in donnees.get("customers", []):
            fiche = dict(c)
            fiche.setdefault("id", self.nouvel_id())
            fiche.setdefault("cards", [])
            self.clients[fiche["id"]] = fiche
            for n in fiche["cards"]:
                self.cartes[n] = fiche["id"]
        self.bons = [dict(b) for b in donnees.get("vouchers", [])]
        for b in self.bons:
            self.cartes.setdefault(b["card"], None)

    def nouvel_id(self):
        self.prochain_client += 1
        return self.prochain_client

    def jeton(self):
        acces = secrets.token_hex(16)
        renouv = "avkr_" + secrets.token_hex(12)
        self.acces[acces] = time.time() + self.duree_jeton
        self.renouvellement.add(renouv)
        return {"access_token": acces, "token_type": "Bearer", "expires_in": self.duree_jeton, "refresh_token": renouv}

    def nouvelle_carte(self):
        if not self.lot.get("open", True):
            return None
        numero = "%s%09d" % (self.lot.get("prefix", ""), self.lot["next"])
        self.lot["next"] += 1
        return numero


class Gestionnaire(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"
    etat = None

    def log_message(self, fmt, *args):
        pass

    def repondre(self, code, corps=None):
        octets = b"" if corps is None else json.dumps(corps).encode("utf-8")
        self.send_response(code)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(octets)))
        self.end_headers()
        self.wfile.write(octets)

    def corps(self):
        n = int(self.headers.get("Content-Length") or 0)
        return self.rfile.read(n).decode("utf-8") if n else ""

    def jeton_valide(self):
        entete = self.headers.get("Authorization") or ""
        if not entete.startswith("Bearer "):
            return False
        echeance = self.etat.acces.get(entete[7:])
        return echeance is not None and echeance > time.time()

    def do_GET(self): self.traiter("GET")
    def do_POST(self): self.traiter("POST")
    def do_PATCH(self): self.traiter("PATCH")
    def do_DELETE(self): self.traiter("DELETE")

    def traiter(self, methode):
        url = urlparse(self.path)
        chemin, requete = unquote(url.path.rstrip("/")), parse_qs(url.query)
        texte = self.corps()
        with self.etat.verrou:
            try:
                code, reponse = self.router(methode, chemin, requete, texte)
            except (ValueError, KeyError) as e:
                code, reponse = 400, {"message": "requête invalide : %s" % e}
        self.repondre(code, reponse)

    def router(self, methode, chemin, requete, texte):
        e = self.etat
        if chemin == "/ping":
            if self.headers.get("Authorization") and not self.jeton_valide():
                return 401, {"message": "jeton invalide"}
            return 200, "pong"
        if chemin == "/oauth/token" and methode == "POST":
            f = {k: v[0] for k, v in parse_qs(texte).items()}
            if f.get("grant_type") == "password":
                if f.get("username") in e.comptes and e.comptes[f["username"]] == f.get("password"):
                    return 200, e.jeton()
                return 401, {"message": "identifiants refusés"}
            if f.get("grant_type") == "refresh_token":
                if f.get("refresh_token") in e.renouvellement:
                    e.renouvellement.discard(f["refresh_token"])
                    return 200, e.jeton()
                return 401, {"message": "jeton de renouvellement refusé"}
            return 400, {"message": "grant_type inconnu"}
        m = re.fullmatch(r"/terminals/([^/]+)/autoconfiguration", chemin)
        if m and methode == "GET":
            if m.group(1) != str(e.terminal.get("id")) or e.terminal_amorce:
                return 403, {"message": "terminal déjà configuré ou inconnu"}
            e.terminal_amorce = True
            renouv = e.jeton()["refresh_token"]
            return 200, {"id": e.terminal["id"], "shopId": e.terminal.get("shopId"), "login": e.terminal.get("login"),
                         "password": e.terminal.get("password"), "refresh_token": renouv}

        if not self.jeton_valide():
            return 401, {"message": "jeton absent, invalide ou expiré"}

        if chemin == "/shops" and methode == "GET":
            return 200, e.shops
        if chemin == "/shop/operations" and methode == "GET":
            return 200, e.operations
        if chemin == "/civilities" and methode == "GET":
            return 200, ["Mr", "Mme"]
        if chemin == "/cards" and methode == "GET":
            return 200, [{"number": n} for n in sorted(e.cartes)]
        m = re.fullmatch(r"/cards/([^/]+)", chemin)
        if m and methode == "GET":
            return (200, {"number": m.group(1)}) if m.group(1) in e.cartes else (404, {"message": "carte inconnue"})
        m = re.fullmatch(r"/cards/([^/]+)/send", chemin)
        if m and methode == "POST":
            return (204, None) if m.group(1) in e.cartes else (404, {"message": "carte inconnue"})
        m = re.fullmatch(r"/cards/([^/]+)/vouchers", chemin)
        if m and methode == "GET":
            statut = requete.get("status", [None])[0]
            return 200, [b for b in e.bons if b["card"] == m.group(1) and (statut is None or str(b.get("status")) == statut)]
        m = re.fullmatch(r"/cards/([^/]+)/sales", chemin)
        if m and methode == "POST":
            return self.creer_vente(m.group(1), json.loads(texte))
        m = re.fullmatch(r"/cards/([^/]+)/sales/([^/]+)", chemin)
        if m and methode == "GET":
            for v in e.ventes.get(m.group(1), {}).values():
                if str(v["id"]) == m.group(2):
                    return 200, v
            return 404, {"message": "vente inconnue"}

        if chemin == "/customers" and methode == "GET":
            nom = (requete.get("lastname", [""])[0]).lower()
            return 200, [c for c in e.clients.values() if (c.get("lastname") or "").lower().startswith(nom)]
        if chemin == "/customers" and methode == "POST":
            fiche = {k: v for k, v in json.loads(texte).items() if k in CHAMPS_CLIENT}
            fiche["id"] = e.nouvel_id()
            fiche["cards"] = []
            if requete.get("cardType"):
                numero = e.nouvelle_carte()
                if numero:
                    fiche["cards"].append(numero)
                    e.cartes[numero] = fiche["id"]
            e.clients[fiche["id"]] = fiche
            return 201, fiche
        m = re.fullmatch(r"/customers/code/([^/]+)", chemin)
        if m and methode == "GET":
            for c in e.clients.values():
                if c.get("code") == m.group(1):
                    return 200, c
            return 404, {"message": "client inconnu"}
        m = re.fullmatch(r"/customers/(\d+)", chemin)
        if m:
            fiche = e.clients.get(int(m.group(1)))
            if fiche is None:
                return 404, {"message": "client inconnu"}
            if methode == "GET":
                return 200, fiche
            if methode == "PATCH":
                return self.patcher(fiche, json.loads(texte))
            if methode == "DELETE":
                del e.clients[fiche["id"]]
                return 204, None
        return 404, {"message": "route inconnue"}

    def patcher(self, fiche, operations):
        for op in operations:
            parties = op["path"].strip("/").split("/")
            if op.get("op") != "replace" or parties[0] not in CHAMPS_CLIENT \
                    or (parties[0] == "address" and (len(parties) != 2 or parties[1] not in CHAMPS_ADRESSE)):
                return 400, {"message": "opération refusée : %s %s" % (op.get("op"), op["path"])}
            valeur = op.get("value")
            if valeur in ("true", "false") and parties[0] in ("isActive", "emailAuthorized", "smsAuthorized"):
                valeur = valeur == "true"
            if len(parties) == 2:
                fiche.setdefault("address", {})[parties[1]] = valeur
            else:
                fiche[parties[0]] = valeur
        return 200, fiche

    def creer_vente(self, carte, vente):
        e = self.etat
        if carte not in e.cartes:
            return 404, {"message": "carte inconnue"}
        deja = e.ventes.setdefault(carte, {})
        if vente.get("receipt") in deja:
            return 409, {"message": "ticket déjà enregistré : %s" % vente.get("receipt")}
        pointes, alertes = [], []
        for ref in vente.get("vouchersUsed") or []:
            bon = next((b for b in e.bons if b["card"] == carte and ref in (b.get("uuid"), b.get("number"))), None)
            if bon is None or bon.get("tickoff"):
                alertes.append({"errorNumber": 1, "value": ref})
            else:
                bon["tickoff"] = True
                pointes.append(ref)
        vente = dict(vente, id=e.prochaine_vente, vouchersUsed=pointes, warnings=alertes)
        e.prochaine_vente += 1
        deja[vente.get("receipt")] = vente
        return 201, vente


def main():
    p = argparse.ArgumentParser()
    p.add_argument("--port", type=int, default=8541)
    p.add_argument("--data", required=True)
    a = p.parse_args()
    with open(a.data, encoding="utf-8") as f:
        Gestionnaire.etat = Etat(json.load(f))
    ThreadingHTTPServer(("127.0.0.1", a.port), Gestionnaire).serve_forever()


if __name__ == "__main__":
    main()
