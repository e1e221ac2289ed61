#!/bin/sh
# Starts Debian's PostgreSQL 15 cluster and creates the sample tenant's role and database, if missing (safe to
# run again). The tables come from Welbeza.Framework's data model (DataModel.xml): OMInterface creates the
# missing ones on its first call for a tenant.
set -e
pg_ctlcluster 15 main status >/dev/null 2>&1 || pg_ctlcluster 15 main start
psql_su() { su postgres -c "psql -v ON_ERROR_STOP=1 -tAc \"$1\""; }
[ "$(psql_su "SELECT 1 FROM pg_roles WHERE rolname='welbeza'")" = 1 ] ||
  psql_su "CREATE ROLE welbeza LOGIN PASSWORD 'welbeza'"
[ "$(psql_su "SELECT 1 FROM pg_database WHERE datname='welbeza_sampletenant'")" = 1 ] ||
  psql_su "CREATE DATABASE welbeza_sampletenant OWNER welbeza"
