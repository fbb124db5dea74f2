#!/usr/bin/env bash
# SQL Server stand-in: installs and starts MariaDB on 127.0.0.1:3307 with its own data folder, creates
# the database dbo and the user elnolia, and loads database/schema.sql when the database is new.
# With --reset the database is dropped and loaded again.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
data=${ELNOLIA_DB_DATA:-/tmp/elnolia-mariadb}
sql() { mariadb --socket="$data/mysqld.sock" -uroot "$@"; }
if [ ! -x /usr/sbin/mariadbd ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server >/dev/null
fi
if ! mariadb-admin --socket="$data/mysqld.sock" -uroot ping >/dev/null 2>&1; then
  if [ ! -d "$data/mysql" ]; then
    mkdir -p "$data"
    mariadb-install-db --user=root --datadir="$data" --auth-root-authentication-method=socket >/dev/null
  fi
  mariadbd --user=root --datadir="$data" --socket="$data/mysqld.sock" --pid-file="$data/mysqld.pid" \
    --bind-address=127.0.0.1 --port=3307 --skip-name-resolve >"$data.log" 2>&1 &
  for _ in $(seq 60); do mariadb-admin --socket="$data/mysqld.sock" -uroot ping >/dev/null 2>&1 && break; sleep 1; done
fi
[ "${1:-}" = --reset ] && sql -e "DROP DATABASE IF EXISTS dbo"
if [ -z "$(sql -N -e "SHOW DATABASES LIKE 'dbo'")" ]; then
  sql -e "CREATE DATABASE dbo; CREATE USER IF NOT EXISTS 'elnolia'@'127.0.0.1' IDENTIFIED BY 'elnolia';
    GRANT ALL ON dbo.* TO 'elnolia'@'127.0.0.1'"
  sql dbo < "$root/database/schema.sql"
fi
