#!/usr/bin/env bash
# Installs MariaDB from Debian's packages if it is missing, starts it on localhost and
# (re)loads the sample database that Sample.config and the tests use.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
if ! [ -x /usr/sbin/mariadbd ]; then
    export DEBIAN_FRONTEND=noninteractive
    apt-get update
    apt-get install -y mariadb-server
fi
if ! mariadb-admin ping >/dev/null 2>&1; then
    /etc/init.d/mariadb start
fi
mariadb < "$here/sample.sql"
