#!/usr/bin/env bash
# ./run.sh       installs what is missing, builds, loads the database afresh and starts the site; prints its address
# ./run.sh test  the same, then runs the tests against the running site
set -euo pipefail
cd "$(dirname "$0")"
top=$PWD run=$PWD/.run
mkdir -p "$run"

missing=""
for package in mono-devel mono-fastcgi-server4 nginx-light postgresql python3-aiosmtpd; do
    dpkg -s $package >/dev/null 2>&1 || missing="$missing $package"
done
if [ -n "$missing" ]; then
    apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
fi
dotnet build src/PetSite.csproj -nologo -v q

# end what an earlier start left running
for pidfile in "$run"/*.pid; do
    [ -f "$pidfile" ] && kill "$(cat "$pidfile")" 2>/dev/null || true
    rm -f "$pidfile"
done

pg_ctlcluster "$(ls /usr/lib/postgresql | sort -n | tail -1)" main start 2>/dev/null || true
su postgres -c "psql -q" <<'SQL'
drop database if exists petsite with (force);
drop role if exists petsite;
create role petsite login password 'petsite';
create database petsite owner petsite;
SQL
PGPASSWORD=petsite psql -h 127.0.0.1 -U petsite -d petsite -q -v ON_ERROR_STOP=1 -f db/schema.sql -f db/sample.sql

# mail goes to a local SMTP server that prints each message; SMS to the gateway's stand-in, through http_proxy
/usr/bin/python3 -u -m aiosmtpd -n -l 127.0.0.1:8025 >"$run/mail.log" 2>&1 & echo $! >"$run/smtp.pid"
rm -f "$run/sms.log"
/usr/bin/python3 stubs/sms_gateway.py 8026 "$run/sms.log" >"$run/sms-gateway.log" 2>&1 & echo $! >"$run/sms.pid"
MONO_IOMAP=all http_proxy=http://127.0.0.1:8026 nohup fastcgi-mono-server4 /applications=/:"$top/src" /socket=tcp:127.0.0.1:9000 \
    >"$run/fastcgi.log" 2>&1 & echo $! >"$run/fastcgi.pid"
cat >"$run/nginx.conf" <<CONF
pid $run/nginx.pid;
error_log $run/nginx.log;
events {}
http {
    access_log off;
    client_body_temp_path $run;
    server {
        listen 127.0.0.1:8080;
        location = / { rewrite ^ /Default.aspx last; }
        location / {
            fastcgi_pass 127.0.0.1:9000;
            include /etc/nginx/fastcgi.conf;
            fastcgi_param PATH_INFO "";
        }
    }
}
CONF
nginx -c "$run/nginx.conf"

# the first request compiles the pages
for i in $(seq 60); do
    curl -sf -o /dev/null http://127.0.0.1:8080/ && break
    sleep 2
done
echo "The site is at http://127.0.0.1:8080/"

if [ "${1:-}" = test ]; then
    dotnet test tests/PetSite.Tests.csproj -nologo
fi
