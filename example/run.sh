#!/usr/bin/env bash
# Starts the example site: builds the web part, puts it and the SharePoint stand-in into bin/, and serves
# this folder with Mono's ASP.NET (fastcgi-mono-server4) behind nginx on 127.0.0.1:PORT (default 8080).
# Stops both when it ends (Ctrl-C or TERM).
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
port=${1:-8080}
fcgiport=${2:-$((port + 1))}

dotnet build "$here/../src/IxsaTra.csproj" -c Release -nologo -v q -o "$here/../src/bin/example" >&2
mkdir -p "$here/bin"
cp "$here/../src/bin/example/IxsaTra.dll" "$here/../src/bin/example/Microsoft.SharePoint.dll" "$here/bin/"

tmp=$(mktemp -d)
chmod 755 "$tmp"
cat > "$tmp/nginx.conf" <<CONF
daemon off;
pid $tmp/nginx.pid;
error_log $tmp/error.log;
events {}
http {
  access_log off; client_body_temp_path $tmp/body; fastcgi_temp_path $tmp/fcgi;
  proxy_temp_path $tmp/proxy; uwsgi_temp_path $tmp/uwsgi; scgi_temp_path $tmp/scgi;
  client_max_body_size 10m;
  server {
    listen 127.0.0.1:$port;
    location /_layouts/15/images/IxsaTra/ { alias $here/../src/Images/IxsaTra/; }
    location / {
      root $here; index Default.aspx;
      include /etc/nginx/fastcgi_params; fastcgi_index Default.aspx;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO ""; fastcgi_pass 127.0.0.1:$fcgiport;
    }
  }
}
CONF

pids=()
stop() {
  kill "${pids[@]}" 2>/dev/null || true
  wait 2>/dev/null || true
  rm -rf "$tmp"
}
trap stop EXIT
trap 'exit 0' INT TERM

fastcgi-mono-server4 /applications=/:"$here" /socket=tcp:127.0.0.1:$fcgiport > "$tmp/fastcgi.log" 2>&1 &
pids+=($!)
nginx -c "$tmp/nginx.conf" &
pids+=($!)
echo "Example site: http://127.0.0.1:$port/"
wait
