#!/bin/bash
# Starts the site: fastcgi-mono-server4 (the ASP.NET host, /fendetec -> web/) behind a private nginx on
# 127.0.0.1:$FENDETEC_PORT (default 8080), and the Solr stand-in (stubs/Solr) on 127.0.0.1:$FENDETEC_SOLR_PORT (default
# port + 2000; the server config's solrurl names it). Builds nothing: run the README's build step first.
# Everything it writes at run time goes under run/; stop.sh stops exactly the processes started here.
set -u

ROOT_DIR="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
WEB_DIR="$ROOT_DIR/web"
RUN_DIR="$ROOT_DIR/run"
PORT="${FENDETEC_PORT:-8080}"
FCGI_PORT="${FENDETEC_FCGI_PORT:-$((PORT + 1000))}"
export FENDETEC_SOLR_PORT="${FENDETEC_SOLR_PORT:-$((PORT + 2000))}"
URL="http://127.0.0.1:$PORT/fendetec/login/login.aspx"
WAIT_SECONDS="${FENDETEC_START_TIMEOUT:-90}"
export MONO_IOMAP=all

# a PID file names a live process of ours when the process exists and runs the program we started
alive() {
    local pidfile="$1" name="$2" pid
    [ -f "$pidfile" ] || return 1
    pid="$(cat "$pidfile" 2>/dev/null)"
    [[ "$pid" =~ ^[0-9]+$ ]] || return 1
    kill -0 "$pid" 2>/dev/null || return 1
    tr '\0' ' ' < "/proc/$pid/cmdline" 2>/dev/null | grep -q -- "$name"
}

if alive "$RUN_DIR/fastcgi.pid" fastcgi-mono-server4 && alive "$RUN_DIR/nginx.pid" nginx && alive "$RUN_DIR/solr.pid" SolrStandIn; then
    echo "Already running (fastcgi PID $(cat "$RUN_DIR/fastcgi.pid"), nginx PID $(cat "$RUN_DIR/nginx.pid")): $URL"
    exit 0
fi
if alive "$RUN_DIR/fastcgi.pid" fastcgi-mono-server4 || alive "$RUN_DIR/nginx.pid" nginx || alive "$RUN_DIR/solr.pid" SolrStandIn; then
    echo "Half running (one of run/fastcgi.pid, run/nginx.pid, run/solr.pid is dead): run ./stop.sh first." >&2
    exit 1
fi
rm -f "$RUN_DIR/fastcgi.pid" "$RUN_DIR/nginx.pid" "$RUN_DIR/solr.pid"

for tool in mono fastcgi-mono-server4 nginx curl; do
    command -v "$tool" >/dev/null || { echo "Missing $tool (see README)." >&2; exit 1; }
done
if [ ! -f "$WEB_DIR/bin/Fendetec.dll" ]; then
    echo "web/bin/Fendetec.dll is missing: build first (see README)." >&2
    exit 1
fi
SOLR_EXE="$(ls -t "$ROOT_DIR"/stubs/Solr/bin/*/*/SolrStandIn.exe "$ROOT_DIR"/stubs/Solr/bin/*/SolrStandIn.exe 2>/dev/null | head -n 1)"
if [ -z "$SOLR_EXE" ]; then
    echo "stubs/Solr/bin/…/SolrStandIn.exe is missing: build first (see README)." >&2
    exit 1
fi

#region Database
mkdir -p "$WEB_DIR/App_Data"
DB_FILE="$WEB_DIR/App_Data/fendetec.db"
if [ ! -f "$DB_FILE" ]; then
    SQLTOOL="$(ls -t "$ROOT_DIR"/stubs/SqlServer/tool/bin/*/SqlTool.exe \
                    "$ROOT_DIR"/stubs/SqlServer/tool/bin/*/*/SqlTool.exe \
                    "$ROOT_DIR"/stubs/SqlServer/tool/bin/*/*/*/SqlTool.exe 2>/dev/null | head -n 1)"
    if [ -z "$SQLTOOL" ]; then
        echo "web/App_Data/fendetec.db is absent and SqlTool.exe is not built (stubs/SqlServer/tool): build first." >&2
        exit 1
    fi
    echo "Creating web/App_Data/fendetec.db from db/schema.sql and db/seed.sql"
    if ! mono "$SQLTOOL" "$DB_FILE" "$ROOT_DIR/db/schema.sql" "$ROOT_DIR/db/seed.sql"; then
        rm -f "$DB_FILE"
        echo "SqlTool failed; no database made." >&2
        exit 1
    fi
fi
#endregion

#region nginx config
mkdir -p "$RUN_DIR/nginx-tmp" "$RUN_DIR/www"
# nginx's document root: run/www/fendetec -> web/, so $document_root$fastcgi_script_name is the real file
ln -sfn "$WEB_DIR" "$RUN_DIR/www/fendetec"
RUN_USER="$(id -un)" RUN_GROUP="$(id -gn)" RUN_DIR="$RUN_DIR" DOC_ROOT="$RUN_DIR/www" PORT="$PORT" FCGI_PORT="$FCGI_PORT" \
    envsubst '${RUN_USER} ${RUN_GROUP} ${RUN_DIR} ${DOC_ROOT} ${PORT} ${FCGI_PORT}' \
    < "$ROOT_DIR/nginx/fendetec.conf.template" > "$RUN_DIR/nginx.conf"
if ! nginx -t -q -e "$RUN_DIR/nginx-error.log" -c "$RUN_DIR/nginx.conf" -p "$RUN_DIR/" 2>"$RUN_DIR/nginx-test.log"; then
    echo "run/nginx.conf does not pass nginx -t:" >&2
    cat "$RUN_DIR/nginx-test.log" >&2
    exit 1
fi
#endregion

#region Start
# setsid: each server leads its own process group, so it outlives this shell and stop.sh can end the group
mkdir -p "$RUN_DIR"
setsid mono "$SOLR_EXE" "$FENDETEC_SOLR_PORT" "$RUN_DIR/solr.log" >"$RUN_DIR/solr-out.log" 2>&1 </dev/null &
echo $! > "$RUN_DIR/solr.pid"
cd "$WEB_DIR"
setsid fastcgi-mono-server4 --applications="/fendetec:$WEB_DIR" --socket="tcp:127.0.0.1:$FCGI_PORT" --printlog \
    >"$RUN_DIR/fastcgi.log" 2>&1 </dev/null &
echo $! > "$RUN_DIR/fastcgi.pid"
setsid nginx -e "$RUN_DIR/nginx-error.log" -c "$RUN_DIR/nginx.conf" -p "$RUN_DIR/" >"$RUN_DIR/nginx.log" 2>&1 </dev/null &
echo $! > "$RUN_DIR/nginx.pid"
cd "$ROOT_DIR"

echo "Waiting for $URL (up to $WAIT_SECONDS s; the first compile of a page takes a while)"
code=000
deadline=$((SECONDS + WAIT_SECONDS))
while [ "$SECONDS" -lt "$deadline" ]; do
    sleep 1
    if ! alive "$RUN_DIR/fastcgi.pid" fastcgi-mono-server4 || ! alive "$RUN_DIR/nginx.pid" nginx || ! alive "$RUN_DIR/solr.pid" SolrStandIn; then
        break
    fi
    code="$(curl -s -o /dev/null -m $((deadline - SECONDS + 1)) -w '%{http_code}' "$URL")"
    if [ "$code" != "000" ] && [ "$code" != "502" ]; then
        echo "Up (HTTP $code): $URL (Solr stand-in: http://127.0.0.1:$FENDETEC_SOLR_PORT/solr/)"
        exit 0
    fi
done
#endregion

echo "The site did not come up (last HTTP code $code)." >&2
echo "--- run/fastcgi.log (tail) ---" >&2
tail -n 40 "$RUN_DIR/fastcgi.log" >&2
echo "--- run/nginx-error.log (tail) ---" >&2
tail -n 20 "$RUN_DIR/nginx-error.log" "$RUN_DIR/nginx.log" "$RUN_DIR/solr-out.log" >&2 2>/dev/null
"$ROOT_DIR/stop.sh" >&2
exit 1
