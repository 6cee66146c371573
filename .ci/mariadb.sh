#!/usr/bin/env bash
# Starts MariaDB on 127.0.0.1:3306 (the stand-in for the product's SQL Server, see README)
# and creates the database and user the server and the tests use. Safe to run twice.
set -e
DATA=${RA_DB_DATA:-/tmp/ra-mariadb}
SOCK=$DATA/mysqld.sock
if ! mariadb-admin --socket="$SOCK" ping >/dev/null 2>&1; then
  if [ ! -d "$DATA/mysql" ]; then
    mkdir -p "$DATA"
    mariadb-install-db --user=root --datadir="$DATA" --auth-root-authentication-method=socket >/dev/null
  fi
  (mariadbd --user=root --datadir="$DATA" --socket="$SOCK" --bind-address=127.0.0.1 --port=3306 \
      --old-mode=NO_NULL_COLLATION_IDS --skip-log-bin > "$DATA/mariadb.log" 2>&1 &)
  for i in $(seq 1 60); do mariadb-admin --socket="$SOCK" ping >/dev/null 2>&1 && break; sleep 1; done
fi
mariadb --socket="$SOCK" -u root <<SQL
CREATE DATABASE IF NOT EXISTS reviewassistant;
CREATE USER IF NOT EXISTS 'ra'@'127.0.0.1' IDENTIFIED BY 'ra';
CREATE USER IF NOT EXISTS 'ra'@'localhost' IDENTIFIED BY 'ra';
GRANT ALL PRIVILEGES ON *.* TO 'ra'@'127.0.0.1';
GRANT ALL PRIVILEGES ON *.* TO 'ra'@'localhost';
SQL
echo "MariaDB ready on 127.0.0.1:3306 (database reviewassistant, user ra)"
