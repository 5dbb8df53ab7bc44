#!/bin/sh
# 建置後以 fastcgi-mono-server4 + nginx 提供 http://127.0.0.1:8080/WebService1.asmx（前景執行，Ctrl-C 結束）
set -e
trap "kill 0" INT
cd "$(dirname "$0")"
dotnet build src -v q -nologo
fastcgi-mono-server4 --applications=/:"$PWD/src/" --socket=tcp:127.0.0.1:9000 &
nginx -p "$PWD/" -c nginx.conf -e stderr &
wait
