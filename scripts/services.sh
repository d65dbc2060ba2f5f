#!/bin/bash
# Starts/stops a private MariaDB and the SQL Server stand-in (stubs/SqlServer) for local runs.
# Usage: scripts/services.sh start [file.sql ...] | stop
set -u
REPO="$(cd "$(dirname "$0")/.." && pwd)"
RUN="$REPO/.run"
DATA="$RUN/mariadb/data"
SOCK="$RUN/mariadb/mysqld.sock"
LOG="$RUN/mariadb/error.log"
STUB="$REPO/stubs/SqlServer"
PORT="$(sed -n 's/.*"Port"[^0-9]*\([0-9]*\).*/\1/p' "$STUB/appsettings.json" | head -1)"
PORT="${PORT:-14330}"

fail() { echo "services.sh: $*" >&2; exit 1; }

. "$REPO/scripts/common.sh"

start() {
    mkdir -p "$RUN/mariadb"
    if [ ! -d "$DATA/mysql" ]; then
        mariadb-install-db --user=root --datadir="$DATA" --auth-root-authentication-method=normal \
            >"$RUN/mariadb/install.log" 2>&1 || { cat "$RUN/mariadb/install.log" >&2; fail "mariadb-install-db failed"; }
    fi
    if ! [ -S "$SOCK" ] || ! mysql -S "$SOCK" -uroot -e 'SELECT 1' >/dev/null 2>&1; then
        mariadbd --no-defaults --user=root --datadir="$DATA" --socket="$SOCK" --bind-address=127.0.0.1 \
            --port=3307 --log-error="$LOG" >/dev/null 2>&1 &
        echo $! >"$RUN/mariadb.pid"
        for _ in $(seq 1 60); do
            mysql -S "$SOCK" -uroot -e 'SELECT 1' >/dev/null 2>&1 && break; sleep 0.5
        done
        mysql -S "$SOCK" -uroot -e 'SELECT 1' >/dev/null 2>&1 || { tail -n 20 "$LOG" >&2; fail "MariaDB did not come up"; }
    fi
    for f in "$STUB/security.sql" "$@"; do
        [ -f "$f" ] || { [ "$f" = "$STUB/security.sql" ] && continue; fail "no such file: $f"; }
        mysql -S "$SOCK" -uroot <"$f" || fail "loading $f failed"
    done
    dotnet build "$STUB/SqlServer.csproj" -c Release -nologo -v q >"$RUN/sqlserver-build.log" 2>&1 \
        || { tail -n 30 "$RUN/sqlserver-build.log" >&2; fail "building the stand-in failed"; }
    stop_pid sqlserver
    dotnet "$STUB/bin/Release/net10.0/SqlServer.dll" >"$RUN/sqlserver.log" 2>&1 &
    echo $! >"$RUN/sqlserver.pid"
    for _ in $(seq 1 60); do
        (exec 3<>"/dev/tcp/127.0.0.1/$PORT") 2>/dev/null && { echo "MariaDB on 127.0.0.1:3307 ($SOCK), SQL Server stand-in on 127.0.0.1:$PORT"; return 0; }
        sleep 0.5
    done
    cat "$RUN/sqlserver.log" >&2
    fail "the SQL Server stand-in did not come up on port $PORT"
}

case "${1:-}" in
    start) shift; start "$@" ;;
    stop) stop_pid sqlserver; stop_pid mariadb ;;
    *) echo "usage: $0 start [file.sql ...] | stop" >&2; exit 2 ;;
esac
