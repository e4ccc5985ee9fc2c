#!/bin/bash
# La commande de test unique : démarre PostgreSQL sur une base neuve créée depuis sql/schema.sql,
# construit la solution et lance les tests MSTest sous Mono et Xvfb, puis arrête ce qu'elle a démarré.
set -u
cd "$(dirname "$0")"
racine=$(pwd)
export MONO_IOMAP=all
# Un fuseau à l'ouest d'UTC, pour le processus comme pour la base : un décalage d'heure ne passe pas inaperçu.
export TZ=America/Martinique
travail=$(mktemp -d /tmp/polaris-test.XXXXXX)
chmod 755 "$travail"

# --- PostgreSQL : une grappe neuve, sur un port à part ---
PGPORT=${POLARIS_PGPORT:-55432}
PGBIN=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -1)
PGDATA="$travail/pg"
mkdir -p "$PGDATA"
if [ "$(id -u)" = 0 ]; then
  chown postgres "$PGDATA"
  commepg() { su postgres -s /bin/bash -c "$*"; }
else
  commepg() { bash -c "$*"; }
fi
commepg "$PGBIN/initdb -D $PGDATA -A trust -U postgres" > /dev/null
commepg "$PGBIN/pg_ctl -D $PGDATA -l $PGDATA/journal -w -o \"-p $PGPORT -k $PGDATA -c listen_addresses=127.0.0.1 -c timezone=$TZ\" start" > /dev/null
pids=""
pop=""
arreter() {
  [ -n "$pids" ] && kill $pids 2>/dev/null
  [ -f "$pop/dovecot.conf" ] && /usr/sbin/dovecot -c "$pop/dovecot.conf" stop 2>/dev/null
  commepg "$PGBIN/pg_ctl -D $PGDATA -m fast stop" > /dev/null 2>&1
  rm -rf "$travail"
}
trap arreter EXIT
psql -q -h 127.0.0.1 -p $PGPORT -U postgres -c "CREATE ROLE polaris LOGIN SUPERUSER PASSWORD 'polaris'" > /dev/null
psql -q -h 127.0.0.1 -p $PGPORT -U postgres -c "CREATE DATABASE polaris OWNER polaris" > /dev/null
psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -p $PGPORT -U polaris -d polaris -f sql/schema.sql > /dev/null || exit 1
export POLARIS_DB="Host=127.0.0.1;Port=$PGPORT;Username=polaris;Password=polaris;Database=polaris"
export POLARIS_LOGS="$travail/logs"

# --- Stand-ins ---
python3 stubs/avomark.py --port 8541 --data stubs/avomark.json & pids="$!"
export AVOMARK_HOST=http://127.0.0.1:8541
python3 stubs/splio.py --port 8542 --data stubs/splio.json & pids="$pids $!"
# API du service aussi en https (8544), avec un certificat fait pour l'occasion ; son empreinte SHA-1 pour l'épingler.
openssl req -x509 -newkey rsa:2048 -nodes -keyout "$travail/tls.key" -out "$travail/tls.crt" -days 2 -subj /CN=127.0.0.1 2> /dev/null
export REPDAEMON_EMPREINTE=$(openssl x509 -in "$travail/tls.crt" -noout -fingerprint -sha1 | sed 's/.*=//; s/://g')
python3 stubs/repdaemon.py --port 8540 --port-rep 8550 --cle polaris/secret --jeton jeton-de-test \
  --port-tls 8544 --tls "$travail/tls.crt" "$travail/tls.key" & pids="$pids $!"
export POLARIS_SERVEUR=http://127.0.0.1:8540 POLARIS_SERVEUR_TLS=https://127.0.0.1:8544
export SPLIO_URL=http://127.0.0.1:8542 SPLIO_APIKEY=cle-de-test
# Serveur POP3 : Dovecot, un compte testeur / secret-pop3.
pop="$travail/dovecot"
mkdir -p "$pop/mail" "$pop/run" "$pop/state"
echo "testeur:{PLAIN}secret-pop3" > "$pop/comptes"
sed -e "s#@DOSSIER@#$pop#g" -e "s#@PORT@#11110#g" stubs/dovecot.conf > "$pop/dovecot.conf"
chown -R dovecot "$pop/mail" 2>/dev/null
/usr/sbin/dovecot -c "$pop/dovecot.conf"
export POP3_PORT=11110
python3 stubs/imprimante.py --port 9100 --fichier "$travail/imprimante.epl" & pids="$pids $!"
export IMPRIMANTE_FICHIER="$travail/imprimante.epl"
mkdir -p "$travail/versions"
python3 stubs/telechargement.py --port 8543 --dossier "$travail/versions" & pids="$pids $!"
export TELECHARGEMENT_DOSSIER="$travail/versions"
for p in 8540 8541 8542 11110 9100 8543 8544 8550; do
  for i in $(seq 50); do (echo > /dev/tcp/127.0.0.1/$p) 2>/dev/null && break; sleep 0.1; done
done

# --- Tests ---
sortie="$travail/sortie"
xvfb-run -a dotnet test tests/Tests.csproj "$@" 2>&1 | tee "$sortie"
code=${PIPESTATUS[0]}

ligne=$(grep -E "Failed: +[0-9]+, Passed: +[0-9]+" "$sortie" | tail -1)
if [ -n "$ligne" ]; then
  echec=$(echo "$ligne" | sed -E 's/.*Failed: +([0-9]+).*/\1/')
  succes=$(echo "$ligne" | sed -E 's/.*Passed: +([0-9]+).*/\1/')
  ignore=$(echo "$ligne" | sed -E 's/.*Skipped: +([0-9]+).*/\1/')
  echo "tests: $succes passed, $echec failed, $ignore skipped"
fi
exit $code
