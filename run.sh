#!/usr/bin/env bash
# The monthly stock count page under Mono's ASP.NET (nginx + fastcgi-mono-server4) against MariaDB.
#   bash run.sh test   installs what is missing, starts MariaDB on a fresh schema, builds, serves the page, runs the tests
#   bash run.sh start  starts MariaDB and the page and prints its URL
#   bash run.sh stop   stops the page and MariaDB
set -e
cd "$(dirname "$(readlink -f "$0")")"
root=$(pwd)
url="http://127.0.0.1:8071/Inventory/DataXML/MonthlyStockDataXML.aspx"

install() {
    command -v mono >/dev/null && command -v fastcgi-mono-server4 >/dev/null && command -v nginx >/dev/null \
        && command -v mariadbd >/dev/null && return
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel mariadb-server nginx mono-fastcgi-server4
}

database() {
    printf '[mysqld]\nlower_case_table_names=1\nold_mode=UTF8_IS_UTF8MB3,NO_NULL_COLLATION_IDS\n' \
        > /etc/mysql/mariadb.conf.d/90-monthlystock.cnf
    service mariadb restart
    if [ "$1" = fresh ] || ! mariadb -e 'USE monthlystock' 2>/dev/null; then
        mariadb -e "CREATE DATABASE IF NOT EXISTS monthlystock CHARACTER SET utf8mb4;
            CREATE USER IF NOT EXISTS 'monthlystock'@'%' IDENTIFIED BY 'monthlystock';
            GRANT ALL ON monthlystock.* TO 'monthlystock'@'%';"
        mariadb monthlystock < db/schema.sql
    fi
}

stop_host() {
    [ -f .run/nginx.pid ] && nginx -c "$root/.run/nginx.conf" -s stop 2>/dev/null || true
    [ -f .run/fastcgi.pid ] && kill "$(cat .run/fastcgi.pid)" 2>/dev/null || true
    rm -f .run/nginx.pid .run/fastcgi.pid
}

host() {
    stop_host
    mkdir -p .run
    cat > .run/nginx.conf <<CONF
pid $root/.run/nginx.pid;
error_log $root/.run/nginx-error.log;
events {}
http {
    access_log off;
    client_body_temp_path $root/.run/body;
    fastcgi_temp_path $root/.run/fastcgi;
    server {
        listen 127.0.0.1:8071;
        root $root/src;
        location / {
            fastcgi_pass 127.0.0.1:9071;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
CONF
    MONO_IOMAP=all TMPDIR="$root/.run" nohup fastcgi-mono-server4 /applications=/:"$root/src" /socket=tcp:127.0.0.1:9071 \
        > .run/fastcgi.log 2>&1 &
    echo $! > .run/fastcgi.pid
    nginx -c "$root/.run/nginx.conf"
    for i in $(seq 60); do
        curl -sf "$url?action=pageChange&langId=1" >/dev/null && return
        sleep 2
    done
    echo "the page did not answer at $url" >&2
    exit 1
}

case "$1" in
    test)
        install
        database fresh
        dotnet build MonthlyStock.csproj
        host
        dotnet test tests/MonthlyStock.Tests.csproj
        ;;
    start)
        install
        database
        dotnet build MonthlyStock.csproj
        host
        echo "$url"
        ;;
    stop)
        stop_host
        service mariadb stop
        ;;
    *)
        echo "usage: bash run.sh test|start|stop" >&2
        exit 2
        ;;
esac
