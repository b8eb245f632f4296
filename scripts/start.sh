#!/usr/bin/env bash
# Starts the web API with what it needs from stubs/ (scripts/standins.sh: PostgreSQL standing in for SAP HANA
# with the demo company, the Service Layer / SLD stand-in), with settings pointing at them.
# Extra arguments go to the web API (e.g. --Kestrel:Endpoints:Http:Url=http://127.0.0.1:5081; its Kestrel endpoint overrides --urls).
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/standins.sh > /dev/null
set -a; . .run/standins.env; set +a
echo "Stand-ins up: PostgreSQL on $PG_HOST:$PG_PORT, company $STANDIN_COMPANY, Service Layer at $API__SapSLUrl__BaseUrl"
trap 'bash scripts/standins.sh stop' EXIT
dotnet run --project 002_ValdaVex/ValdaVex.csproj -- "$@"
