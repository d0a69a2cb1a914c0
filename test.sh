#!/bin/bash
# Builds the site and tests, starts the site from a fresh copy of the web root on free ports with its own
# database and maildir, runs the xunit tests against it and prints "N passed, N failed".
# Extra arguments go to xunit.console, e.g. ./test.sh -method ElbeVel.Web.Tests.HomeTests.Root_redirects_to_home
set -e
cd "$(dirname "$0")"
mkdir -p src/obj
(
	flock 9
	[ -d src/node_modules ] || (cd src && npm install --no-audit --no-fund)
	dotnet build -nologo -v q src
	dotnet build -nologo -v q tests/ElbeVel.Web.Tests
) 9>src/obj/build.lock

T=$(mktemp -d "${TMPDIR:-/tmp}/elbevel-test.XXXXXX")
mkdir "$T/web"
tar -C src --exclude=./obj --exclude='./App_Data/*.db' --exclude=./App_Data/Images --exclude=./App_Data/Uploads \
	--exclude=./App_Data/Logs -cf - . | tar -C "$T/web" -xf -
read -r PORT FCGI_PORT SMTP_PORT < <(/usr/bin/python3 -c '
import socket
s = [socket.socket() for _ in range(3)]
for x in s: x.bind(("127.0.0.1", 0))
print(*[x.getsockname()[1] for x in s])')
WEBROOT=$T/web RUN_DIR=$T/run PORT=$PORT FCGI_PORT=$FCGI_PORT SMTP_PORT=$SMTP_PORT SKIP_BUILD=1 ./run.sh >"$T/run.log" 2>&1 &
SITE=$!
RC=1
finish() {
	kill $SITE 2>/dev/null; wait $SITE 2>/dev/null || true
	if [ $RC -eq 0 ]; then rm -rf "$T"; else echo "Site logs kept in $T (run.log, run/fastcgi.log)" >&2; fi
}
trap finish EXIT
export SITE_URL=http://127.0.0.1:$PORT SITE_DB=$T/web/App_Data/elbevel.db SITE_MAILDIR=$T/run/mail
for i in $(seq 240); do
	kill -0 $SITE 2>/dev/null || { cat "$T/run.log" >&2; echo "The site did not start" >&2; exit 1; }
	code=$(curl -s -o /dev/null -m 60 -w '%{http_code}' "$SITE_URL/home" || true)
	case $code in 000|502|503|504) sleep 0.5 ;; *) break ;; esac
done

NUGET=${NUGET_PACKAGES:-$HOME/.nuget/packages}
set +e
mono "$NUGET/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" tests/ElbeVel.Web.Tests/bin/ElbeVel.Web.Tests.dll \
	-noshadow "$@" | tee "$T/xunit.log"
XRC=${PIPESTATUS[0]}
set -e
summary=$(grep -E '  Total: [0-9]+' "$T/xunit.log" | tail -1)
if [ -z "$summary" ]; then
	echo "No xunit summary (exit code $XRC)" >&2
	exit 1
fi
num() { echo "$summary" | grep -oE "$1: [0-9]+" | grep -oE '[0-9]+' || echo 0; }
failed=$(( $(num Failed) + $(num Errors) ))
passed=$(( $(num Total) - $(num Failed) - $(num Skipped) ))
echo "$passed passed, $failed failed"
[ $failed -eq 0 ] && [ $passed -gt 0 ] && [ $XRC -eq 0 ] && RC=0
exit $RC
