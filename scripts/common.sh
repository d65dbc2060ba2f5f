# Sourced by services.sh and site.sh; each sets RUN, the folder of its pid files.

stop_pid() { # stop_pid NAME: kill the process in $RUN/NAME.pid and wait for it to end
    local f="$RUN/$1.pid"
    [ -f "$f" ] || return 0
    local pid; pid="$(cat "$f")"
    if kill "$pid" 2>/dev/null; then
        for _ in $(seq 1 60); do kill -0 "$pid" 2>/dev/null || break; sleep 0.5; done
    fi
    rm -f "$f"
}
