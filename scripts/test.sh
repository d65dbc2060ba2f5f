#!/bin/bash
# Builds everything and runs all the tests, with MariaDB, the SQL Server stand-in and the example site
# started for the run and stopped again afterwards.
set -u
REPO="$(cd "$(dirname "$0")/.." && pwd)"
cd "$REPO"
export MONO_EVENTLOG_TYPE="local:$REPO/.run/eventlog"
mkdir -p "$REPO/.run/eventlog"
rc=0
dotnet build Lannera.Afx.slnx -nologo -v q || exit 1
bash scripts/services.sh start example/App_Data/security-seed.sql example/App_Data/example.sql || rc=1
[ $rc -eq 0 ] && { bash scripts/site.sh start || rc=1; }
# A zone with daylight-saving time, so that dates on either side of a change can be told apart.
[ $rc -eq 0 ] && { TZ=Europe/Oslo dotnet test Lannera.Afx.slnx --no-build -nologo || rc=1; }
bash scripts/site.sh stop
exit $rc
