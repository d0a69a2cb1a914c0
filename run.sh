#!/bin/bash
# Starts the site on http://127.0.0.1:${PORT:-8080}/ in the foreground; Ctrl-C stops all it started.
# Env: WEBROOT (default src), RUN_DIR (default run), PORT, FCGI_PORT, SMTP_PORT, SKIP_BUILD=1 (no dotnet build).
set -e
cd "$(dirname "$0")"
WEBROOT=$(realpath "${WEBROOT:-src}")
RUN_DIR=${RUN_DIR:-$PWD/run}
PORT=${PORT:-8080}
FCGI_PORT=${FCGI_PORT:-9000}
SMTP_PORT=${SMTP_PORT:-2525}
mkdir -p "$RUN_DIR/tmp" "$RUN_DIR/nginx"
RUN_DIR=$(realpath "$RUN_DIR")
export TMPDIR=$RUN_DIR/tmp XDG_CONFIG_HOME=$RUN_DIR

[ -n "$SKIP_BUILD" ] || dotnet build -nologo -v q src
[ -d "$WEBROOT/node_modules" ] || (cd "$WEBROOT" && npm install --no-audit --no-fund)
DB=$WEBROOT/App_Data/elbevel.db
if [ ! -f "$DB" ]; then
	cat "$WEBROOT/App_Data/schema.sql" "$WEBROOT/App_Data/seed.sql" | sqlite3 "$DB.new" && mv "$DB.new" "$DB"
fi
if ! grep -q "port=\"$SMTP_PORT\"" "$WEBROOT/Web.config"; then
	sed -i -E "s/(<network host=\"localhost\" port=\")[0-9]+/\1$SMTP_PORT/" "$WEBROOT/Web.config"
fi
if [ ! -f "$RUN_DIR/cert.pem" ]; then
	openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -keyout "$RUN_DIR/key.pem" -out "$RUN_DIR/cert.pem" \
		-subj /CN=localhost -addext "subjectAltName=DNS:localhost,IP:127.0.0.1" 2>/dev/null
	cert-sync --quiet --user "$RUN_DIR/cert.pem" >/dev/null
fi
cat > "$RUN_DIR/nginx.conf" <<CONF
daemon off;
$([ "$(id -u)" != 0 ] || echo "user root root;")
pid $RUN_DIR/nginx.pid;
error_log $RUN_DIR/nginx-error.log;
events {}
http {
	include /etc/nginx/mime.types;
	access_log $RUN_DIR/nginx-access.log;
	client_body_temp_path $RUN_DIR/nginx/body;
	fastcgi_temp_path $RUN_DIR/nginx/fastcgi;
	proxy_temp_path $RUN_DIR/nginx/proxy;
	uwsgi_temp_path $RUN_DIR/nginx/uwsgi;
	scgi_temp_path $RUN_DIR/nginx/scgi;
	client_max_body_size 20m;
	server {
		listen 127.0.0.1:$PORT;
		root $WEBROOT;
		location /node_modules/ { }
		location ~* ^/(app_data|bin|obj)(/|\$) { return 404; }
		location / {
			fastcgi_pass 127.0.0.1:$FCGI_PORT;
			include /etc/nginx/fastcgi_params;
			fastcgi_param PATH_INFO "";
			fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
		}
	}
}
CONF

PIDS=()
stop() { trap - EXIT INT TERM; [ ${#PIDS[@]} -eq 0 ] || kill "${PIDS[@]}" 2>/dev/null; wait; }
trap stop EXIT
trap 'exit 130' INT
trap 'exit 143' TERM
/usr/bin/python3 stubs/smtp.py "$RUN_DIR/mail" "$SMTP_PORT" "$RUN_DIR/cert.pem" "$RUN_DIR/key.pem" &
PIDS+=($!)
fastcgi-mono-server4 --applications=/:"$WEBROOT" --socket=tcp:127.0.0.1:"$FCGI_PORT" >>"$RUN_DIR/fastcgi.log" 2>&1 &
PIDS+=($!)
nginx -p "$RUN_DIR/nginx" -e "$RUN_DIR/nginx-error.log" -c "$RUN_DIR/nginx.conf" &
PIDS+=($!)
echo "Serving http://127.0.0.1:$PORT/ (logs in $RUN_DIR, mail in $RUN_DIR/mail)"
wait -n
echo "A server stopped; stopping the rest" >&2
exit 1
