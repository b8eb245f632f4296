#!/usr/bin/env bash
# Builds the solution and runs every test; starts what the tests need first.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build Enterprise.slnx -v q -clp:NoSummary
# The stand-ins (PostgreSQL for SAP HANA with the demo company, the Service Layer / SLD stand-in) for the
# tests that use them; their settings reach the tests as environment variables.
if bash scripts/standins.sh > /dev/null; then
  set -a; . .run/standins.env; set +a
  trap 'bash scripts/standins.sh stop > /dev/null 2>&1 || true' EXIT
else
  echo "test.sh: the stand-ins could not be started; tests that need them will fail" >&2
fi
out=$(mktemp)
set +e
dotnet test Enterprise.slnx --no-build 2>&1 | tee "$out"
rc=${PIPESTATUS[0]}
set -e
passed=$(grep -oE 'Passed: +[0-9]+' "$out" | awk '{s+=$2} END {print s+0}')
failed=$(grep -oE 'Failed: +[0-9]+' "$out" | awk '{s+=$2} END {print s+0}')
echo "$passed passed, $failed failed"
exit "$rc"
