#!/usr/bin/env bash
# Builds the solution and runs every test; starts what the tests need first.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build Enterprise.slnx -v q -clp:NoSummary
# PostgreSQL stands in for SAP HANA (stubs/Sap.Hana): start it for the tests that use the database.
if bash scripts/pg.sh > /dev/null; then
  set -a; . .run/pg.env; set +a
else
  echo "test.sh: PostgreSQL could not be started; tests that need it will fail" >&2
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
