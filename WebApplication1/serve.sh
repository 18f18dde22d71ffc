#!/usr/bin/env bash
# Builds the site and serves it on 127.0.0.1:$PORT (8080 when unset) until stopped:
# fastcgi-mono-server4 runs the pages, nginx passes every request to it.
set -e
site=$(cd "$(dirname "$0")" && pwd)
port=${PORT:-8080}
fcgi_port=${FCGI_PORT:-$((port + 1))}
dotnet build "$site/WebApplication1.csproj" -nologo -v q

run=$(mktemp -d)
trap 'kill $fcgi 2>/dev/null; rm -rf "$run"' EXIT
cat > "$run/nginx.conf" <<CONF
daemon off;
pid $run/nginx.pid;
error_log $run/error.log;
events {}
http {
    access_log off;
    server {
        listen 127.0.0.1:$port;
        root $site;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:$fcgi_port;
        }
    }
}
CONF
fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:$fcgi_port &
fcgi=$!
echo "Serving http://127.0.0.1:$port/Default.aspx"
nginx -c "$run/nginx.conf"
