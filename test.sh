#!/bin/bash
# La commande de test unique : construit la solution et lance les tests MSTest sous Mono et Xvfb.
set -u
cd "$(dirname "$0")"
export MONO_IOMAP=all

sortie=$(mktemp)
xvfb-run -a dotnet test tests/Tests.csproj 2>&1 | tee "$sortie"
code=${PIPESTATUS[0]}

ligne=$(grep -E "Failed: +[0-9]+, Passed: +[0-9]+" "$sortie" | tail -1)
if [ -n "$ligne" ]; then
  echec=$(echo "$ligne" | sed -E 's/.*Failed: +([0-9]+).*/\1/')
  succes=$(echo "$ligne" | sed -E 's/.*Passed: +([0-9]+).*/\1/')
  ignore=$(echo "$ligne" | sed -E 's/.*Skipped: +([0-9]+).*/\1/')
  echo "tests: $succes passed, $echec failed, $ignore skipped"
fi
rm -f "$sortie"
exit $code
