#!/usr/bin/env bash
# Stand-in for the SAP HANA server: brings up a local PostgreSQL (Debian's package) for this checkout.
# Installs postgresql when missing (apt-get update first), keeps its cluster under ./.run/pg, listens on
# 127.0.0.1 at $PGPORT or the first free port from 5432 on, and makes the role and database the program
# uses. Prints the settings as shell lines (PG_HOST, PG_PORT, PG_USER, PG_PASSWORD, PG_DATABASE), which
# are also written to ./.run/pg.env for the other scripts to source.
#   bash scripts/pg.sh          start (idempotent)
#   bash scripts/pg.sh stop     stop the cluster
set -euo pipefail
cd "$(dirname "$0")/.."
ROOT=$(pwd)
RUN="$ROOT/.run/pg"
DATA="$RUN/data"
PG_USER=${PG_USER:-beas}
PG_PASSWORD=${PG_PASSWORD:-beas}
PG_DATABASE=${PG_DATABASE:-beas}

pg_bin() { ls -d /usr/lib/postgresql/*/bin 2>/dev/null | sort -V | tail -1; }

BIN=$(pg_bin)
if [ -z "$BIN" ]; then
  export DEBIAN_FRONTEND=noninteractive
  apt-get update -qq
  apt-get install -y -qq postgresql >/dev/null
  BIN=$(pg_bin)
fi
[ -n "$BIN" ] || { echo "pg.sh: PostgreSQL could not be installed" >&2; exit 1; }

# PostgreSQL refuses to run as root: run its server as the 'postgres' account then.
as_pg() {
  if [ "$(id -u)" = 0 ]; then (cd / && runuser -u postgres -- "$@"); else "$@"; fi
}

mkdir -p "$RUN"
if [ "$(id -u)" = 0 ]; then
  chown postgres: "$RUN"; chmod 755 "$ROOT/.run" "$RUN"
  # The 'postgres' account may not reach into this checkout (e.g. under /root): keep the cluster in /tmp then.
  if ! (cd / && runuser -u postgres -- test -w "$RUN"); then
    RUN="/tmp/beas-pg-$(printf '%s' "$ROOT" | md5sum | cut -c1-8)"; DATA="$RUN/data"
    mkdir -p "$RUN"; chown postgres: "$RUN"
  fi
fi

if [ "${1:-}" = stop ]; then
  [ -f "$DATA/postmaster.pid" ] && as_pg "$BIN/pg_ctl" -D "$DATA" -m fast -w stop >/dev/null || true
  exit 0
fi


port_free() { ! (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

running() { [ -f "$DATA/postmaster.pid" ] && as_pg "$BIN/pg_ctl" -D "$DATA" status >/dev/null 2>&1; }

if [ ! -f "$DATA/PG_VERSION" ]; then
  pwfile="$RUN/.pw"
  printf '%s\n' "$PG_PASSWORD" > "$pwfile"
  [ "$(id -u)" = 0 ] && chown postgres: "$pwfile"
  as_pg "$BIN/initdb" -D "$DATA" -U postgres --pwfile="$pwfile" -A scram-sha-256 -E UTF8 --locale=C.UTF-8 >/dev/null
  rm -f "$pwfile"
fi

if running; then
  PG_PORT=$(sed -n 4p "$DATA/postmaster.pid")
else
  PG_PORT=${PGPORT:-}
  if [ -z "$PG_PORT" ]; then
    [ -f "$RUN/port" ] && PG_PORT=$(cat "$RUN/port")
    if [ -z "$PG_PORT" ] || ! port_free "$PG_PORT"; then
      PG_PORT=5432
      while ! port_free "$PG_PORT"; do PG_PORT=$((PG_PORT + 1)); done
    fi
  fi
  as_pg "$BIN/pg_ctl" -D "$DATA" -l "$RUN/log" -w -t 60 \
    -o "-c listen_addresses=127.0.0.1 -p $PG_PORT -k $RUN -c fsync=off -c max_connections=200" start >/dev/null
fi
echo "$PG_PORT" > "$RUN/port"

psql_su() { PGPASSWORD="$PG_PASSWORD" "$BIN/psql" -h 127.0.0.1 -p "$PG_PORT" -U postgres -v ON_ERROR_STOP=1 -qtA "$@"; }
if [ "$(psql_su -d postgres -c "SELECT 1 FROM pg_roles WHERE rolname = '$PG_USER'")" != 1 ]; then
  psql_su -d postgres -c "CREATE ROLE \"$PG_USER\" LOGIN SUPERUSER PASSWORD '$PG_PASSWORD'"
fi
if [ "$(psql_su -d postgres -c "SELECT 1 FROM pg_database WHERE datname = '$PG_DATABASE'")" != 1 ]; then
  psql_su -d postgres -c "CREATE DATABASE \"$PG_DATABASE\" OWNER \"$PG_USER\""
fi

cat > "$ROOT/.run/pg.env" <<EOF
PG_BIN=$BIN
PG_HOST=127.0.0.1
PG_PORT=$PG_PORT
PG_USER=$PG_USER
PG_PASSWORD=$PG_PASSWORD
PG_DATABASE=$PG_DATABASE
EOF
cat "$ROOT/.run/pg.env"
