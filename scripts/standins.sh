#!/usr/bin/env bash
# Brings up the stand-ins the web API and the tests need, all from stubs/ and all on loopback:
#  - PostgreSQL standing in for SAP HANA (scripts/pg.sh);
#  - the demo company on it (stubs/DemoCompany: company list, company schema from the program's EF model);
#  - the SAP Service Layer / SLD stand-in (stubs/ServiceLayer), in the background;
#  - the outbound stand-in (stubs/Outbound: SAP B1 IAM, Google/Microsoft sign-in, webhook subscriber, analytics
#    collector, iframe-preflight pages), in the background.
# Writes the settings that point the web API at them to .run/standins.env (ASP.NET Core's environment form).
#   bash scripts/standins.sh          start (idempotent)
#   bash scripts/standins.sh stop     stop the Service Layer and outbound stand-ins (PostgreSQL: bash scripts/pg.sh stop)
set -euo pipefail
# The web API's own Kestrel settings (e.g. Kestrel__Endpoints__Http__Url) are not the stand-ins'.
unset ${!Kestrel__@}
cd "$(dirname "$0")/.."
RUN=.run
COMPANY=${COMPANY:-SBODEMO}
mkdir -p "$RUN"

sl_running() { [ -f "$RUN/sl.pid" ] && kill -0 "$(cat "$RUN/sl.pid")" 2>/dev/null; }
ob_running() { [ -f "$RUN/outbound.pid" ] && kill -0 "$(cat "$RUN/outbound.pid")" 2>/dev/null; }

if [ "${1:-}" = stop ]; then
  if sl_running; then kill "$(cat "$RUN/sl.pid")"; fi
  if ob_running; then kill "$(cat "$RUN/outbound.pid")"; fi
  rm -f "$RUN/sl.pid" "$RUN/outbound.pid"
  exit 0
fi

bash scripts/pg.sh > /dev/null
. "$RUN/pg.env"
export Database__Provider=HANA
export Database__Server="$PG_DATABASE@$PG_HOST:$PG_PORT"
export Database__User="$PG_USER" Database__Password="$PG_PASSWORD"

# The demo company is made from the library's own EF model.
dotnet build stubs/DemoCompany/DemoCompany.csproj -v q -clp:NoSummary > "$RUN/democompany-build.log" 2>&1 \
  || { cat "$RUN/democompany-build.log" >&2; exit 1; }
dotnet stubs/DemoCompany/bin/Debug/net10.0/DemoCompany.dll --Company "$COMPANY" \
  || { echo "standins.sh: the demo company could not be made" >&2; exit 1; }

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

# The outbound stand-in: HTTP on loopback (webhooks, collector, Google/Microsoft, the IAM token endpoint for the
# collector's client-credentials token), the IAM realm over HTTPS on loopback (self-signed; the web API pins its
# SHA-256 thumbprint). Everything stays on loopback, which the iframe preflight refuses.
if ob_running; then
  read -r OB_PORT OB_TLS_PORT OB_PUBLIC < "$RUN/outbound.ports" || true
else
  dotnet build stubs/Outbound/Outbound.csproj -v q -clp:NoSummary > "$RUN/outbound-build.log" 2>&1 \
    || { cat "$RUN/outbound-build.log" >&2; exit 1; }
  OB_PORT=${OB_PORT:-40030}
  while ! port_free "$OB_PORT"; do OB_PORT=$((OB_PORT + 1)); done
  OB_TLS_PORT=${OB_TLS_PORT:-40020}
  while ! port_free "$OB_TLS_PORT" || [ "$OB_TLS_PORT" = "$OB_PORT" ]; do OB_TLS_PORT=$((OB_TLS_PORT + 1)); done
  OB_PUBLIC=
  rm -f "$RUN/outbound.thumbprint"
  nohup dotnet stubs/Outbound/bin/Debug/net10.0/Outbound.dll --Http:Port "$OB_PORT" --Https:Port "$OB_TLS_PORT" \
    --ThumbprintFile "$PWD/$RUN/outbound.thumbprint" > "$RUN/outbound.log" 2>&1 &
  echo $! > "$RUN/outbound.pid"
  echo "$OB_PORT $OB_TLS_PORT $OB_PUBLIC" > "$RUN/outbound.ports"
  for _ in $(seq 60); do
    curl -fs "http://127.0.0.1:$OB_PORT/standin/health" > /dev/null 2>&1 && break
    ob_running || { cat "$RUN/outbound.log" >&2; exit 1; }
    sleep 0.5
  done
fi
IAM="https://127.0.0.1:$OB_TLS_PORT/auth/realms/sapb1"
OB="http://127.0.0.1:$OB_PORT"
IAM_HTTP_TOKEN="$OB/auth/realms/sapb1/protocol/openid-connect/token"

cat > "$RUN/standins.env" <<EOF
Database__Provider=HANA
Database__Server=$Database__Server
Database__User=$PG_USER
Database__Password=$PG_PASSWORD
API__SapSLUrl__BaseUrl=http://127.0.0.1:$SL_PORT/b1s/v1/
API__SapSLUrl__SldUrl=http://127.0.0.1:$SL_PORT/
API__SapSLUrl__VerifySSL=false
STANDIN_COMPANY=$COMPANY
API__BeasLegacyApi__ExecutablePath=$PWD/stubs/BeasEngine/beas.exe
Authentication__SapB1Iam__Enabled=true
Authentication__SapB1Iam__Authority=$IAM
Authentication__SapB1Iam__ClientId=beas-web
Authentication__SapB1Iam__ClientSecret=beas-web-secret
Authentication__SapB1Iam__AuthorityCertificateThumbprint=$(cat "$RUN/outbound.thumbprint")
Mcp__OAuth__Authority=$IAM
Mcp__OAuth__Audience=beas-mcp
Mcp__OAuth__ValidateAuthorityCertificate=false
ExternalAuth__Google__ClientId=google-client
ExternalAuth__Google__ClientSecret=google-secret
ExternalAuth__Microsoft__ClientId=microsoft-client
ExternalAuth__Microsoft__ClientSecret=microsoft-secret
ExternalAuth__Microsoft__TenantId=common
ExternalAuth__Google__SignInHost=$OB
ExternalAuth__Google__ApiHost=$OB
ExternalAuth__Microsoft__SignInHost=$OB
ExternalAuth__Microsoft__ApiHost=$OB
Webhooks__AllowHttp=true
Webhooks__AllowPrivateNetwork=true
Analytics__Sync__TokenUrl=$IAM_HTTP_TOKEN
Analytics__Sync__CollectorUrl=$OB/collector
Analytics__Sync__ClientId=beas-telemetry
Analytics__Sync__ClientSecret=beas-telemetry-secret
STANDIN_OUTBOUND_URL=$OB
STANDIN_WEBHOOK_URL=$OB/webhooks
EOF
cat "$RUN/pg.env" >> "$RUN/standins.env"
cat "$RUN/standins.env"
