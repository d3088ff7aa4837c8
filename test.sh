#!/usr/bin/env bash
# Builds the program, the SQL Server stand-in and the tests, runs the tests against the stand-in
# on port 1433, stops it, and exits with the tests' status.
set -e
cd "$(dirname "$0")"
dotnet build src
dotnet build stubs/SqlServerStandIn
dotnet build tests

log=$(mktemp)
dotnet stubs/SqlServerStandIn/bin/Debug/net10.0/SqlServerStandIn.dll 1433 src/DatabaseSample.sql > "$log" 2>&1 &
standin=$!
trap 'kill $standin 2>/dev/null; rm -f "$log"' EXIT
until grep -q listening "$log"; do
    kill -0 $standin 2>/dev/null || { cat "$log"; exit 1; }
    sleep 0.2
done

dotnet test tests --no-build
