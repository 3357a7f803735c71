#!/usr/bin/env bash
# Start: builds, lays the web service out in publicado/ (IntegradorNFSe.asmx and Web.config at the
# root, the assemblies and the working files in bin/), then starts on 127.0.0.1 the city stand-in
# (port 8095, the sample configuration's) and the host: mono-fastcgi-server4 behind nginx.
# ./inicia.sh para: stops what an earlier start left running.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
PORTA=${PORTA:-8080}
APP=$PWD/publicado

for pid in "$APP"/*.pid; do
    [ -f "$pid" ] && kill "$(cat "$pid")" 2>/dev/null || true
done
[ "${1:-}" = para ] && exit 0

dotnet build nfse.sln -v q -nologo
mkdir -p "$APP/bin" "$APP/nginx"
cp nfsews/IntegradorNFSe.asmx nfsews/Web.config "$APP/"
cp nfsews/bin/Debug/net48/* stubs/plugin_simulador/bin/Debug/net48/plugin_simulador.dll \
    stubs/datalake_json/bin/Debug/net48/datalake_json.dll "$APP/bin/"

nohup mono stubs/prefeitura/bin/Debug/net48/prefeitura.exe 8095 > "$APP/prefeitura.log" 2>&1 &
echo $! > "$APP/prefeitura.pid"
MONO_MANAGED_WATCHER=disabled nohup fastcgi-mono-server4 /applications=/:"$APP" /socket=tcp:127.0.0.1:9000 > "$APP/fastcgi.log" 2>&1 &
echo $! > "$APP/fastcgi.pid"

cat > "$APP/nginx/nginx.conf" <<CONF
worker_processes 1;
daemon off;
pid $APP/nginx/nginx.pid;
error_log $APP/nginx/error.log;
events { worker_connections 64; }
http {
    access_log off;
    client_body_temp_path $APP/nginx/body;
    fastcgi_temp_path $APP/nginx/fastcgi;
    proxy_temp_path $APP/nginx/proxy;
    uwsgi_temp_path $APP/nginx/uwsgi;
    scgi_temp_path $APP/nginx/scgi;
    server {
        listen 127.0.0.1:$PORTA;
        root $APP;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
            fastcgi_pass 127.0.0.1:9000;
        }
    }
}
CONF
nohup nginx -c "$APP/nginx/nginx.conf" > "$APP/nginx/nginx.log" 2>&1 &
echo $! > "$APP/nginx.pid"

URL=http://127.0.0.1:$PORTA/IntegradorNFSe.asmx
for i in $(seq 60); do
    curl -sf -o /dev/null "$URL?WSDL" && break
    sleep 1
done
curl -sf -o /dev/null "$URL?WSDL"
echo "IntegradorNFSe: $URL"
