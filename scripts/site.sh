#!/bin/bash
# Starts/stops the example site (example/) in its real host: fastcgi-mono-server4 behind nginx.
# Usage: scripts/site.sh start | stop
#   start: builds the site, starts MariaDB and the SQL Server stand-in (scripts/services.sh, with the
#          seeds) unless the stand-in is already running (then example/App_Data/example.sql must
#          have been loaded with them), starts fastcgi-mono-server4 on
#          127.0.0.1:9088 and nginx on 127.0.0.1:8088, waits for the site and prints its address.
#   stop:  stops nginx, fastcgi-mono-server4, the stand-in and MariaDB by their process IDs.
# Pids, logs and temporary files go under .run/site/.
set -u
REPO="$(cd "$(dirname "$0")/.." && pwd)"
SITE="$REPO/example"
RUN="$REPO/.run/site"
PORT=8088
FCGI_PORT=9088

fail() { echo "site.sh: $*" >&2; exit 1; }

. "$REPO/scripts/common.sh"

start() {
    mkdir -p "$RUN/tmp" "$RUN/nginx"
    dotnet build "$SITE/Lannera.Afx.Example.csproj" -nologo -v q >"$RUN/build.log" 2>&1 \
        || { tail -n 30 "$RUN/build.log" >&2; fail "building the site failed"; }
    if ! [ -f "$REPO/.run/sqlserver.pid" ] || ! kill -0 "$(cat "$REPO/.run/sqlserver.pid")" 2>/dev/null; then
        bash "$REPO/scripts/services.sh" start "$SITE/App_Data/security-seed.sql" "$SITE/App_Data/example.sql" || exit 1
    fi
    stop_pid nginx
    stop_pid fastcgi
    (cd "$SITE" && TMPDIR="$RUN/tmp" exec fastcgi-mono-server4 /applications=/:"$SITE" \
        /socket=tcp:127.0.0.1:$FCGI_PORT >"$RUN/fastcgi.log" 2>&1) &
    echo $! >"$RUN/fastcgi.pid"
    cat >"$RUN/nginx.conf" <<CONF
worker_processes 1;
daemon off;
pid $RUN/nginx/nginx.pid;
error_log $RUN/nginx/error.log;
events { worker_connections 64; }
http {
    access_log off;
    client_body_temp_path $RUN/nginx/body;
    fastcgi_temp_path $RUN/nginx/fastcgi;
    proxy_temp_path $RUN/nginx/proxy;
    uwsgi_temp_path $RUN/nginx/uwsgi;
    scgi_temp_path $RUN/nginx/scgi;
    server {
        listen 127.0.0.1:$PORT;
        root $SITE;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:$FCGI_PORT;
        }
    }
}
CONF
    nginx -c "$RUN/nginx.conf" >"$RUN/nginx.log" 2>&1 &
    echo $! >"$RUN/nginx.pid"
    for _ in $(seq 1 120); do
        if curl -s -o /dev/null -f "http://127.0.0.1:$PORT/Account/SignIn"; then
            echo "Example site on http://127.0.0.1:$PORT/"
            return 0
        fi
        sleep 1
    done
    tail -n 30 "$RUN/fastcgi.log" "$RUN/nginx/error.log" >&2
    fail "the site did not answer on http://127.0.0.1:$PORT/"
}

case "${1:-}" in
    start) start ;;
    stop) stop_pid nginx; stop_pid fastcgi; bash "$REPO/scripts/services.sh" stop ;;
    *) echo "usage: $0 start | stop" >&2; exit 2 ;;
esac
