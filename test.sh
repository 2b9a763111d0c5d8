#!/usr/bin/env bash
# Builds the solution and runs the tests under Mono against a local MariaDB.
# Last line: "N passed, F failed". Exits non-zero when the build or a test fails.
set -uo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all

DB_USER=k3test
DB_PASS=k3test
CNF=/etc/mysql/mariadb.conf.d/99-k3dbalhelper.cnf
if [ ! -f "$CNF" ]; then
    printf '[mysqld]\nlower_case_table_names=1\nbind-address=127.0.0.1\n' > "$CNF"
fi
if ! mariadb-admin ping >/dev/null 2>&1; then
    service mariadb start >/dev/null || { echo "MariaDB does not start"; echo "0 passed, 1 failed"; exit 1; }
fi
mariadb -u root <<SQL || { echo "database set-up failed"; echo "0 passed, 1 failed"; exit 1; }
CREATE USER IF NOT EXISTS '$DB_USER'@'127.0.0.1' IDENTIFIED BY '$DB_PASS';
CREATE USER IF NOT EXISTS '$DB_USER'@'localhost' IDENTIFIED BY '$DB_PASS';
DROP DATABASE IF EXISTS k3main_test;
DROP DATABASE IF EXISTS k3web_test;
CREATE DATABASE k3main_test CHARACTER SET utf8mb4;
CREATE DATABASE k3web_test CHARACTER SET utf8mb4;
GRANT ALL PRIVILEGES ON k3main_test.* TO '$DB_USER'@'127.0.0.1';
GRANT ALL PRIVILEGES ON k3web_test.* TO '$DB_USER'@'127.0.0.1';
GRANT ALL PRIVILEGES ON k3main_test.* TO '$DB_USER'@'localhost';
GRANT ALL PRIVILEGES ON k3web_test.* TO '$DB_USER'@'localhost';
FLUSH PRIVILEGES;
SQL

if ! dotnet build K3DBALHelper.sln -c Debug -nologo -v q; then
    echo "build failed"
    echo "0 passed, 1 failed"
    exit 1
fi

RUNNER=$(ls -d "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
OUT=$(mktemp)
xvfb-run -a mono "$RUNNER" tests/K3DBALHelper.Tests/bin/Debug/net48/K3DBALHelper.Tests.dll -noappdomain -parallel none 2>&1 | tee "$OUT"
rc=${PIPESTATUS[0]}
summary=$(grep -E 'Total: [0-9]+' "$OUT" | tail -1)
num() { echo "$summary" | grep -oE "$1: [0-9]+" | grep -oE '[0-9]+' || echo 0; }
total=$(num Total); errors=$(num Errors); failed=$(num Failed); skipped=$(num Skipped)
rm -f "$OUT"
if [ -z "$summary" ]; then
    echo "0 passed, 1 failed"
    exit 1
fi
failed=$((failed + errors))
echo "$((total - failed - skipped)) passed, $failed failed"
[ "$rc" -eq 0 ] && [ "$failed" -eq 0 ]
