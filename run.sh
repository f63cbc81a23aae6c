#!/usr/bin/env bash
# The TELSANIA site: "start" (default) builds src/POSMySQL, starts MariaDB (loading db/schema.sql the
# first time), fastcgi-mono-server4 and nginx; "stop" ends the site; "test" starts it and runs the tests.
set -e
cd "$(dirname "$0")"
site=http://127.0.0.1:8080/Preference/listNewProductGroupPriceDate.aspx
if [ "$1" = stop ]; then
    nginx -p "$PWD/" -c conf/nginx.conf -s stop || true
    pkill -f fastcgi-mono-server4 || true
    exit 0
fi
dotnet build src/POSMySQL -c Release
service mariadb start
mysql -e 'USE telsania' 2>/dev/null || mysql < db/schema.sql
mkdir -p .run
if ! pgrep -f fastcgi-mono-server4 >/dev/null; then
    setsid fastcgi-mono-server4 /applications=/:"$PWD/src/TELSANIA" /socket=tcp:127.0.0.1:9000 </dev/null >.run/fastcgi.log 2>&1 &
fi
kill -0 "$(cat .run/nginx.pid 2>/dev/null)" 2>/dev/null || nginx -p "$PWD/" -c conf/nginx.conf
for i in $(seq 60); do curl -sf -o /dev/null "$site" && break; sleep 2; done
echo "TELSANIA is served at $site"
if [ "$1" = test ]; then dotnet test tests/PageTests; fi
