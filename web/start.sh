#!/usr/bin/env bash
# Builds IxdeRex into web/bin and serves web/ on http://127.0.0.1:8080/ with Mono's ASP.NET
# (fastcgi-mono-server4 on 127.0.0.1:9000) behind nginx. Stopping this script stops both.
set -e
WEB="$(cd "$(dirname "$0")" && pwd)"
dotnet build "$WEB/../src/IxdeRex" -o "$WEB/bin" -nologo -v q
RUN="$(mktemp -d)" && chmod 755 "$RUN"
fastcgi-mono-server4 /applications=/:"$WEB" /socket=tcp:127.0.0.1:9000 &
MONO_PID=$!
nginx -p "$RUN" -c "$WEB/nginx.conf" &
NGINX_PID=$!
trap 'kill $NGINX_PID $MONO_PID 2>/dev/null; wait; rm -rf "$RUN"' EXIT
trap 'exit 0' INT TERM
wait
