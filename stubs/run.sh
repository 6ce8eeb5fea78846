#!/usr/bin/env bash
# Starts the stand-ins that the library runs against (see the README): PostgreSQL with the
# database of stubs/ServiceSP/schema.sql and the rows of the SQL files that SERVICESP_SEED names,
# the ServiceSP stand-in host and, where no display is set, Xvfb; runs COMMAND in PROGRAM_FOLDER
# with MONO_IOMAP=all, then stops what it started.
# The program folder is also the host's XML folder, as when the program runs on the host.
# Usage: bash stubs/run.sh PROGRAM_FOLDER COMMAND [ARGS...]
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
folder=$(cd "$1" && pwd)
shift
port=8765
uploads=$(mktemp -d)
server=
started_postgres=0

cleanup() {
    [ -z "$server" ] || kill "$server" 2>/dev/null || true
    [ "$started_postgres" = 0 ] || service postgresql stop >/dev/null
    rm -rf "$uploads"
}
trap cleanup EXIT

if ! pg_isready -q -h 127.0.0.1; then
    service postgresql start >/dev/null
    started_postgres=1
    for _ in $(seq 50); do pg_isready -q -h 127.0.0.1 && break; sleep 0.2; done
fi
PGOPTIONS='-c client_min_messages=warning' runuser -u postgres -- psql -q -v ON_ERROR_STOP=1 <<'SQL'
DROP DATABASE IF EXISTS servicesp;
DROP ROLE IF EXISTS servicesp;
CREATE ROLE servicesp LOGIN PASSWORD 'servicesp';
CREATE DATABASE servicesp OWNER servicesp;
SQL
for sql in "$here/ServiceSP/schema.sql" ${SERVICESP_SEED:-}; do
    PGPASSWORD=servicesp psql -q -h 127.0.0.1 -U servicesp -d servicesp -v ON_ERROR_STOP=1 -f "$sql"
done

dotnet build -v q -nologo "$here/ServiceSP" >/dev/null
dotnet "$here/ServiceSP/bin/Debug/net10.0/ServiceSP.dll" "$port" "$folder" "$uploads" \
    "Host=127.0.0.1;Username=servicesp;Password=servicesp;Database=servicesp;Options=-c DateStyle=ISO,MDY" &
server=$!
for _ in $(seq 100); do (echo >"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break; sleep 0.2; done

cd "$folder"
if [ -z "${DISPLAY:-}" ]; then
    MONO_IOMAP=all xvfb-run -a -s "-screen 0 1024x768x24" "$@"
else
    MONO_IOMAP=all "$@"
fi
