#!/usr/bin/env bash
# Builds the site and serves it on 127.0.0.1:$PORT (default 8080): nginx in front of
# fastcgi-mono-server4. Runs until stopped; the database is SimpleTaskManager.WebUI/App_Data/SimpleTaskManager.db.
set -euo pipefail
cd "$(dirname "$0")"
PORT=${PORT:-8080}
FCGI_PORT=${FCGI_PORT:-$((PORT + 1000))}
ROOT=$PWD/SimpleTaskManager.WebUI
RUN=$PWD/.run
dotnet build "$ROOT/SimpleTaskManager.WebUI.csproj" -v q -nologo
mkdir -p "$ROOT/App_Data" "$RUN/tmp"
cat > "$RUN/nginx.conf" <<CONF
worker_processes 1;
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events { worker_connections 64; }
http {
    access_log off;
    client_max_body_size 20m;
    client_body_temp_path $RUN/tmp/body;
    fastcgi_temp_path $RUN/tmp/fastcgi;
    proxy_temp_path $RUN/tmp/proxy;
    uwsgi_temp_path $RUN/tmp/uwsgi;
    scgi_temp_path $RUN/tmp/scgi;
    server {
        listen 127.0.0.1:$PORT;
        root $ROOT;
        location / {
            fastcgi_pass 127.0.0.1:$FCGI_PORT;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
CONF
LD_LIBRARY_PATH="$ROOT/bin" fastcgi-mono-server4 /applications=/:"$ROOT" /socket=tcp:127.0.0.1:$FCGI_PORT &
FCGI=$!
nginx -c "$RUN/nginx.conf" -g 'daemon off;' &
NGINX=$!
trap 'kill $FCGI $NGINX 2>/dev/null' EXIT INT TERM
echo "SimpleTaskManager: http://127.0.0.1:$PORT/"
wait -n $FCGI $NGINX
