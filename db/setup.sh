#!/bin/sh
# 建立資料來源 B、F 的資料庫與連線帳號 cysa，並載入 schema.sql（root 執行，MariaDB 需已啟動）
set -e
cd "$(dirname "$0")"
for db in cysa_b cysa_f; do
  mysql -uroot -e "CREATE DATABASE IF NOT EXISTS $db CHARACTER SET utf8mb4"
  mysql -uroot "$db" < schema.sql
  for host in 127.0.0.1 localhost; do
    mysql -uroot -e "CREATE USER IF NOT EXISTS 'cysa'@'$host' IDENTIFIED BY 'cysa'; GRANT ALL ON $db.* TO 'cysa'@'$host'"
  done
done
