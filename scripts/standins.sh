#!/usr/bin/env bash
# Brings up the stand-ins the web API and the tests need, all from stubs/ and all on loopback:
#  - PostgreSQL standing in for SAP HANA (scripts/pg.sh);
#  - the demo company on it (stubs/DemoCompany: company list, company schema from the program's EF model);
#  - the SAP Service Layer / SLD stand-in (stubs/ServiceLayer), in the background.
# Writes the settings that point the web API at them to .run/standins.env (ASP.NET Core's environment form).
#   bash scripts/standins.sh          start (idempotent)
#   bash scripts/standins.sh stop     stop the Service Layer stand-in (PostgreSQL stops with: bash scripts/pg.sh stop)
set -euo pipefail
cd "$(dirname "$0")/.."
RUN=.run
COMPANY=${COMPANY:-SBODEMO}
mkdir -p "$RUN"

sl_running() { [ -f "$RUN/sl.pid" ] && kill -0 "$(cat "$RUN/sl.pid")" 2>/dev/null; }

if [ "${1:-}" = stop ]; then
  if sl_running; then kill "$(cat "$RUN/sl.pid")"; fi
  rm -f "$RUN/sl.pid"
  exit 0
fi

bash scripts/pg.sh > /dev/null
. "$RUN/pg.env"
export Database__Provider=HANA
export Database__Server="$PG_DATABASE@$PG_HOST:$PG_PORT"
export Database__User="$PG_USER" Database__Password="$PG_PASSWORD"

# The demo company is made from the library's own EF model, so it needs the library's DbContexts in the build.
if dotnet build stubs/DemoCompany/DemoCompany.csproj -v q -clp:NoSummary > "$RUN/democompany-build.log" 2>&1; then
  dotnet stubs/DemoCompany/bin/Debug/net10.0/DemoCompany.dll --Company "$COMPANY"
else
  echo "standins.sh: stubs/DemoCompany does not build yet (see $RUN/democompany-build.log); demo company not made" >&2
fi

port_free() { ! (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
if sl_running; then
  SL_PORT=$(cat "$RUN/sl.port")
else
  dotnet build stubs/ServiceLayer/ServiceLayer.csproj -v q -clp:NoSummary > "$RUN/sl-build.log" 2>&1 \
    || { cat "$RUN/sl-build.log" >&2; exit 1; }
  SL_PORT=${SL_PORT:-50000}
  while ! port_free "$SL_PORT"; do SL_PORT=$((SL_PORT + 1)); done
  Database__ConnectionString="Host=$PG_HOST;Port=$PG_PORT;Username=$PG_USER;Password=$PG_PASSWORD;Database=$PG_DATABASE" \
    nohup dotnet stubs/ServiceLayer/bin/Debug/net10.0/ServiceLayer.dll --urls "http://127.0.0.1:$SL_PORT" \
    > "$RUN/sl.log" 2>&1 &
  echo $! > "$RUN/sl.pid"
  echo "$SL_PORT" > "$RUN/sl.port"
  for _ in $(seq 60); do
    curl -fs "http://127.0.0.1:$SL_PORT/sld/sld.svc/GetUserLoginApproach" > /dev/null 2>&1 && break
    sl_running || { cat "$RUN/sl.log" >&2; exit 1; }
    sleep 0.5
  done
fi

cat > "$RUN/standins.env" <<EOF
Database__Provider=HANA
Database__Server=$Database__Server
Database__User=$PG_USER
Database__Password=$PG_PASSWORD
API__SapSLUrl__BaseUrl=http://127.0.0.1:$SL_PORT/b1s/v1/
API__SapSLUrl__SldUrl=http://127.0.0.1:$SL_PORT/
API__SapSLUrl__VerifySSL=false
STANDIN_COMPANY=$COMPANY
EOF
cat "$RUN/pg.env" >> "$RUN/standins.env"
cat "$RUN/standins.env"
