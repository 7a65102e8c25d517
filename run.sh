#!/usr/bin/env bash
# Starts the service as it runs on these machines: the SQL Server stand-in (with the schema on a new
# database), the conferencing platform stand-in, fastcgi-mono-server4 with src/ as the application
# root, and nginx on http://127.0.0.1:8080/. Ctrl-C stops them all.
#   ./run.sh            build, start, and wait for Ctrl-C
#   ./run.sh test       build, start on a new database, run the tests, stop
set -euo pipefail
ROOT="$(cd "$(dirname "$0")" && pwd)"
RUN="$ROOT/.run"
SQL_PORT=14330 PLATFORM_PORT=8081 FASTCGI_PORT=9071 HTTP_PORT=8080
export PLATFORM_USER="${PLATFORM_USER:-platform-admin}" PLATFORM_PASSWORD="${PLATFORM_PASSWORD:-platform-secret}"
export DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1

[ "${1:-}" = test ] && rm -rf "$RUN"
mkdir -p "$RUN/nginx"
pids=()
stop() { for pid in "${pids[@]}"; do kill "$pid" 2>/dev/null || true; done; wait 2>/dev/null || true; }
trap stop EXIT
trap 'exit 130' INT TERM

dotnet build "$ROOT/src/Ralvivia.PEXIP.Api.csproj" -v q -nologo

if [ ! -f "$RUN/database.sqlite" ]; then
    python3 "$ROOT/stubs/sqlserver/server.py" --data "$RUN/database.sqlite" --run "$ROOT/src/DB/Schema.sql" > "$RUN/schema.log"
fi
python3 "$ROOT/stubs/sqlserver/server.py" --port $SQL_PORT --data "$RUN/database.sqlite" > "$RUN/sqlserver.log" 2>&1 &
pids+=($!)
python3 "$ROOT/stubs/platform/server.py" --port $PLATFORM_PORT --user "$PLATFORM_USER" --password "$PLATFORM_PASSWORD" > "$RUN/platform.log" 2>&1 &
pids+=($!)
MONO_ENV_OPTIONS=--debug fastcgi-mono-server4 /applications=/:"$ROOT/src/" /socket=tcp:127.0.0.1:$FASTCGI_PORT > "$RUN/fastcgi.log" 2>&1 &
pids+=($!)
cat > "$RUN/nginx/nginx.conf" <<CONF
daemon off;
pid $RUN/nginx/nginx.pid;
error_log $RUN/nginx/error.log;
events { worker_connections 64; }
http {
    access_log $RUN/nginx/access.log;
    client_body_temp_path $RUN/nginx/body;
    fastcgi_temp_path $RUN/nginx/fastcgi;
    proxy_temp_path $RUN/nginx/proxy;
    uwsgi_temp_path $RUN/nginx/uwsgi;
    scgi_temp_path $RUN/nginx/scgi;
    server {
        listen 127.0.0.1:$HTTP_PORT;
        root $ROOT/src;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:$FASTCGI_PORT;
        }
    }
}
CONF
nginx -c "$RUN/nginx/nginx.conf" &
pids+=($!)

# The first request compiles Global.asax and runs Application_Start: wait for it.
for _ in $(seq 120); do
    code=$(curl -s -o /dev/null -w '%{http_code}' "http://127.0.0.1:$HTTP_PORT/Api/Management/HealthCheck" || true)
    case "$code" in 2*|4*|503) break ;; esac
    sleep 1
done
echo "service on http://127.0.0.1:$HTTP_PORT/ (logs in $RUN and src/App_Data)"

if [ "${1:-}" = test ]; then
    export SERVICE_URL="http://127.0.0.1:$HTTP_PORT" PLATFORM_URL="http://127.0.0.1:$PLATFORM_PORT" SQLSERVER_STANDIN="$ROOT/stubs/sqlserver/server.py"
    export SERVICE_LOG="$ROOT/src/App_Data/api-log.txt" SQL_DATA="$RUN/database.sqlite"
    set +e
    dotnet test "$ROOT/tests/Ralvivia.PEXIP.Api.Tests.csproj" --logger "console;verbosity=normal" 2>&1 | tee "$RUN/test.log"
    status=${PIPESTATUS[0]}
    set -e
    passed=$(grep -c '^\s*Passed ' "$RUN/test.log" || true)
    failed=$(grep -c '^\s*Failed ' "$RUN/test.log" || true)
    echo "$passed passed, $failed failed"
    exit "$status"
fi
wait
