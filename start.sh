#!/usr/bin/env bash
# Builds the app if needed, starts the stand-ins of stubs/, the SMTP server, the FastCGI host and
# nginx on http://127.0.0.1:8080, waits until /health answers; Ctrl-C (or TERM) stops them all.
# The records of the stand-ins, the mailbox and nginx's files are kept in run/.
set -u
cd "$(dirname "$0")"
root=$(pwd)
run=$root/run
mkdir -p "$run/tmp"

if [ ! -f src/bin/wsProviderProxy.dll ] || [ -n "$(find src -newer src/bin/wsProviderProxy.dll -name '*.cs*')" ]; then
  dotnet build src || exit 1
fi

pids=()
stop() { kill "${pids[@]}" 2>/dev/null; wait; }
trap stop EXIT
trap 'exit 130' INT TERM

/usr/bin/python3 stubs/provider.py 8001 "$run/provider.jsonl" & pids+=($!)
/usr/bin/python3 stubs/umg.py "$run/umg.jsonl" 8000 8010 & pids+=($!)
/usr/bin/python3 stubs/elasticsearch.py 9200 "$run/elasticsearch.jsonl" & pids+=($!)
/usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:2525 -c aiosmtpd.handlers.Mailbox "$run/mail" & pids+=($!)
MONO_IOMAP=all fastcgi-mono-server4 /applications=/:"$root/src" /socket=tcp:127.0.0.1:9000 \
  > "$run/fastcgi.log" 2>&1 & pids+=($!)
nginx -p "$root/" -c nginx.conf -e "$run/nginx-error.log" -g 'daemon off;' & pids+=($!)

until curl -s -o /dev/null --max-time 60 http://127.0.0.1:8080/health; do sleep 1; done
echo "serving on http://127.0.0.1:8080"
wait
