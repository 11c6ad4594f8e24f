#!/usr/bin/env bash
# Stand-in for the inventory SQL Server: starts PostgreSQL on localhost, lets local connections to
# the inventory database Specops3 in without a password (as Integrated Security does) and loads
# seed.sql into it, owned by the user who runs the program.
set -eu
cd "$(dirname "$0")"
read -r ver name _ < <(pg_lsclusters -h | head -n 1)
hba=/etc/postgresql/$ver/$name/pg_hba.conf
grep -q "^host Specops3" "$hba" || sed -i '1i host Specops3 all 127.0.0.1/32 trust\nhost Specops3 all ::1/128 trust' "$hba"
pg_ctlcluster "$ver" "$name" start 2>/dev/null || pg_ctlcluster "$ver" "$name" reload
user=${PGUSER:-$(id -un)}
su postgres -c "psql -qtc \"SELECT 1 FROM pg_roles WHERE rolname='$user'\"" | grep -q 1 || su postgres -c "createuser '$user'"
su postgres -c "dropdb --if-exists Specops3 && createdb -O '$user' Specops3"
psql -q -h localhost -U "$user" -d Specops3 -f seed.sql
