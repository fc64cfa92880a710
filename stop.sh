#!/bin/bash
# Stops the site started by start.sh: only the processes named in run/fastcgi.pid, run/nginx.pid and run/solr.pid
# (and the process groups they lead, as start.sh starts them with setsid). Nothing else is touched.
set -u

ROOT_DIR="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
RUN_DIR="$ROOT_DIR/run"

stop_one() {
    local pidfile="$1" name="$2" pid pgid i
    if [ ! -f "$pidfile" ]; then
        echo "$name: not running (no $(basename "$pidfile"))"
        return 0
    fi
    pid="$(cat "$pidfile" 2>/dev/null)"
    if ! [[ "$pid" =~ ^[0-9]+$ ]] || ! kill -0 "$pid" 2>/dev/null \
        || ! tr '\0' ' ' < "/proc/$pid/cmdline" 2>/dev/null | grep -q -- "$name"; then
        echo "$name: not running (stale PID file removed)"
        rm -f "$pidfile"
        return 0
    fi
    pgid="$(ps -o pgid= -p "$pid" | tr -d ' ')"
    if [ "$pgid" = "$pid" ]; then
        kill -TERM -- "-$pid" 2>/dev/null
    else
        kill -TERM "$pid" 2>/dev/null
    fi
    for ((i = 0; i < 50; i++)); do
        kill -0 "$pid" 2>/dev/null || break
        sleep 0.2
    done
    if kill -0 "$pid" 2>/dev/null; then
        if [ "$pgid" = "$pid" ]; then kill -KILL -- "-$pid" 2>/dev/null; else kill -KILL "$pid" 2>/dev/null; fi
    fi
    rm -f "$pidfile"
    echo "$name: stopped (PID $pid)"
}

stop_one "$RUN_DIR/nginx.pid" nginx
stop_one "$RUN_DIR/fastcgi.pid" fastcgi-mono-server4
stop_one "$RUN_DIR/solr.pid" SolrStandIn
exit 0
