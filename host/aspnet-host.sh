#!/usr/bin/env bash
# The ASP.NET host: fastcgi-mono-server4 behind nginx on 127.0.0.1, both in the background.
#   host/aspnet-host.sh start <name> <http port> <fastcgi port> <vpath:dir>[,<vpath:dir>...]
#   host/aspnet-host.sh stop <name>
# The nginx config, the logs and the process ids go to $ASPNET_HOST_STATE/<name> (default .host/<name> in the
# repository). start returns once both ports take connections. Runs set MONO_IOMAP=all.
# As in SharePoint, <web>/_vti_bin/... is served by the /_vti_bin application (the request's URL stays in RawUrl).
set -euo pipefail
state=${ASPNET_HOST_STATE:-$(cd "$(dirname "$0")/.." && pwd)/.host}/$2
case $1 in
start)
  mkdir -p "$state"
  apps="" root=""
  IFS=, read -ra pairs <<< "$5"
  for pair in "${pairs[@]}"; do
    dir=$(cd "${pair#*:}" && pwd)
    apps="$apps${apps:+,}${pair%%:*}:$dir"
    if [ "${pair%%:*}" = / ] || [ -z "$root" ]; then root=$dir; fi
  done
  cat > "$state/nginx.conf" <<CONF
daemon off; pid $state/nginx.pid; error_log $state/nginx_err.log;
events {}
http { access_log off; client_body_temp_path $state; fastcgi_temp_path $state;
  proxy_temp_path $state; uwsgi_temp_path $state; scgi_temp_path $state;
  server { listen 127.0.0.1:$3; root $root; client_max_body_size 0;
    rewrite ^/.+(/_vti_bin/.*)\$ \$1 break;
    location / { fastcgi_pass 127.0.0.1:$4; include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO ""; fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name; } } }
CONF
  MONO_IOMAP=all nohup fastcgi-mono-server4 /applications="$apps" /socket=tcp:127.0.0.1:$4 > "$state/fastcgi.log" 2>&1 &
  echo $! > "$state/fastcgi.pid"
  nohup nginx -c "$state/nginx.conf" -e "$state/nginx_err.log" > /dev/null 2>&1 &
  for port in $4 $3; do
    for i in $(seq 100); do (exec 3<> /dev/tcp/127.0.0.1/$port) 2> /dev/null && break; sleep 0.2; done
  done
  echo "$2: http://127.0.0.1:$3/ ($apps), logs in $state"
  ;;
stop)
  for pid in "$state/nginx.pid" "$state/fastcgi.pid"; do
    [ -f "$pid" ] && kill "$(cat "$pid")" 2> /dev/null || true
    rm -f "$pid"
  done
  ;;
*)
  echo "usage: $0 start <name> <http port> <fastcgi port> <vpath:dir>[,<vpath:dir>...] | stop <name>" >&2; exit 2
  ;;
esac
