#!/usr/bin/env bash
# Builds the web part and serves the example on http://127.0.0.1:8080/ : fastcgi-mono-server4 runs the
# pages behind nginx, which also serves the web part's class resources at /_wpresources/.
#   bash example/serve.sh        start (writes the servers' process ids to example/.run/)
#   bash example/serve.sh stop   stop both
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
run="$here/.run"

stop() {
    for name in nginx fastcgi; do
        if [ -f "$run/$name.pid" ]; then
            kill "$(cat "$run/$name.pid")" 2>/dev/null || true
            rm -f "$run/$name.pid"
        fi
    done
}

stop
[ "${1:-}" = stop ] && exit 0

dotnet build "$here/../src/Telerik.Sharepoint.csproj" -o "$here/bin" -nologo -v quiet
mkdir -p "$run/tmp" "$here/_wpresources/Telerik.Sharepoint"
cp -r "$here/../src/GridResources" "$here/_wpresources/Telerik.Sharepoint/"

cat > "$run/nginx.conf" <<CONF
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events {}
http {
    access_log $run/nginx-access.log;
    client_body_temp_path $run/tmp/body;
    fastcgi_temp_path $run/tmp/fastcgi;
    proxy_temp_path $run/tmp/proxy;
    uwsgi_temp_path $run/tmp/uwsgi;
    scgi_temp_path $run/tmp/scgi;
    include /etc/nginx/mime.types;
    server {
        listen 127.0.0.1:8080;
        root $here;
        location /_wpresources/ { }
        location / {
            fastcgi_pass 127.0.0.1:9000;
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
        }
    }
}
CONF

setsid fastcgi-mono-server4 /applications=/:"$here" /socket=tcp:127.0.0.1:9000 > "$run/fastcgi.log" 2>&1 < /dev/null &
echo $! > "$run/fastcgi.pid"
nginx -c "$run/nginx.conf"
for _ in $(seq 1 60); do
    if curl -sf -o /dev/null http://127.0.0.1:8080/Default.aspx; then
        echo "Serving http://127.0.0.1:8080/Default.aspx and http://127.0.0.1:8080/Lists/Tasks/AllItems.aspx"
        echo "Stop with: bash example/serve.sh stop"
        exit 0
    fi
    sleep 1
done
echo "The example did not answer; see $run/fastcgi.log" >&2
exit 1
