#!/usr/bin/env bash
# Starts MariaDB and CUPS (no systemd here) and loads every part's schema (<part>/sql/*.sql)
# and the tests' data (tests/*/sql/*.sql). Safe to run again: each file recreates what it loads.
set -euo pipefail
cd "$(dirname "$0")/.."
if ! mysqladmin ping >/dev/null 2>&1; then
  mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
  (mysqld_safe >/dev/null 2>&1 &)
  for i in $(seq 60); do mysqladmin ping >/dev/null 2>&1 && break; sleep 1; done
fi
mysql -e "CREATE USER IF NOT EXISTS 'wms'@'localhost' IDENTIFIED BY 'Wms#2026'; CREATE USER IF NOT EXISTS 'wms'@'127.0.0.1' IDENTIFIED BY 'Wms#2026';
  GRANT ALL ON *.* TO 'wms'@'localhost'; GRANT ALL ON *.* TO 'wms'@'127.0.0.1'; FLUSH PRIVILEGES;"
for f in */sql/*.sql tests/*/sql/*.sql; do
  [ -f "$f" ] && mysql --default-character-set=utf8mb4 < "$f"
done
if ! lpstat -r 2>/dev/null | grep -q "is running"; then (cupsd >/dev/null 2>&1 || true); sleep 2; fi
if ! lpstat -p PDF >/dev/null 2>&1; then
  lpadmin -p PDF -E -v cups-pdf:/ -m lsb/usr/cups-pdf/CUPS-PDF_opt.ppd 2>/dev/null || lpadmin -p PDF -E -v cups-pdf:/ -m raw
fi
lpadmin -d PDF
mkdir -p "$HOME/PDF"
