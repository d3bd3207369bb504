#!/usr/bin/env bash
# Builds everything and runs the tests against PostgreSQL on this machine: installs it from
# Debian's packages when missing, starts it, and makes a fresh test database each run.
set -euo pipefail
cd "$(dirname "$0")"

if ! compgen -G "/usr/lib/postgresql/*/bin/postgres" >/dev/null; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql
fi
version=$(ls /usr/lib/postgresql | sort -V | tail -n 1)
pg_lsclusters -h | grep -q "^$version main" || pg_createcluster "$version" main
port=$(pg_lsclusters -h | awk -v v="$version" '$1 == v && $2 == "main" { print $3 }')
# A server killed without a clean shutdown leaves pid and socket lock files behind, and the
# process they name may still be there or another's, so whether it answers decides the start.
if ! pg_isready -q -p "$port"; then
  rm -f "/var/run/postgresql/.s.PGSQL.$port.lock"
  pg_ctlcluster "$version" main start
fi

psql_admin() { runuser -u postgres -- psql -p "$port" -v ON_ERROR_STOP=1 -qtAc "$1"; }
psql_admin "SELECT 1 FROM pg_roles WHERE rolname = 'core_logging'" | grep -q 1 \
  || psql_admin "CREATE ROLE core_logging LOGIN CREATEDB PASSWORD 'core_logging'"
psql_admin "DROP DATABASE IF EXISTS core_logging_test"
psql_admin "CREATE DATABASE core_logging_test OWNER core_logging"

export CORE_LOGGING_TEST_PG="Host=localhost;Port=$port;Username=core_logging;Password=core_logging;Database=core_logging_test"
dotnet build Core.Logging.slnx
dotnet test Core.Logging.slnx --no-build
