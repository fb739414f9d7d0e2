#!/usr/bin/env bash
# Starts the stand-ins the program and its tests run on; it can be run twice.
# - MariaDB in Oracle mode on 127.0.0.1:3306 stands in for the report service's Oracle database:
#   database obvezo (latin1) with stubs/schema.sql, user report/report (src/App.config).
# - CUPS with the cups-pdf virtual printer PDF as default printer stands in for the printer;
#   printed notes land as PDF files in /var/spool/cups-pdf/out.
set -eu
here=$(cd "$(dirname "$0")" && pwd)
data=/var/lib/gdelivery-mariadb
socket=$data/mysqld.sock

if [ ! -d "$data/mysql" ]; then
  mariadb-install-db --user=mysql --datadir="$data" >/dev/null
fi
if ! mariadb-admin --socket="$socket" ping >/dev/null 2>&1; then
  mariadbd --user=mysql --datadir="$data" --socket="$socket" --sql-mode=ORACLE \
    --bind-address=127.0.0.1 --port=3306 >"$data.log" 2>&1 &
  for _ in $(seq 60); do
    mariadb-admin --socket="$socket" ping >/dev/null 2>&1 && break
    sleep 1
  done
fi
mariadb --socket="$socket" -u root <<'SQL'
CREATE DATABASE IF NOT EXISTS obvezo CHARACTER SET latin1;
CREATE USER IF NOT EXISTS 'report'@'localhost' IDENTIFIED BY 'report';
CREATE USER IF NOT EXISTS 'report'@'127.0.0.1' IDENTIFIED BY 'report';
GRANT ALL ON obvezo.* TO 'report'@'localhost';
GRANT ALL ON obvezo.* TO 'report'@'127.0.0.1';
SQL
mariadb --socket="$socket" -u root obvezo <"$here/schema.sql"

sed -i 's|^#\?Out .*|Out /var/spool/cups-pdf/out|' /etc/cups/cups-pdf.conf
mkdir -p /var/spool/cups-pdf/out
if ! lpstat -r 2>/dev/null | grep -q "is running"; then
  cupsd
  for _ in $(seq 30); do
    lpstat -r 2>/dev/null | grep -q "is running" && break
    sleep 1
  done
fi
lpadmin -p PDF -v cups-pdf:/ -m lsb/usr/cups-pdf/CUPS-PDF_opt.ppd -E
lpadmin -d PDF
