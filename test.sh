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
elif [ "$(mariadb -u root -N -e 'SELECT @@lower_case_table_names')" != "1" ]; then
    # Started before the setting was written (e.g. by the package's installation).
    service mariadb restart >/dev/null || { echo "MariaDB does not restart"; echo "0 passed, 1 failed"; exit 1; }
fi
mariadb -u root <<SQL || { echo "database set-up failed"; echo "0 passed, 1 failed"; exit 1; }
CREATE USER IF NOT EXISTS '$DB_USER'@'127.0.0.1' IDENTIFIED BY '$DB_PASS';
CREATE USER IF NOT EXISTS '$DB_USER'@'localhost' IDENTIFIED BY '$DB_PASS';
DROP DATABASE IF EXISTS k3main_test;
DROP DATABASE IF EXISTS k3web_test;
CREATE DATABASE k3main_test CHARACTER SET utf8mb4;
CREATE DATABASE k3web_test CHARACTER SET utf8mb4;
GRANT ALL PRIVILEGES ON \`k3%\`.* TO '$DB_USER'@'127.0.0.1';
GRANT ALL PRIVILEGES ON \`k3%\`.* TO '$DB_USER'@'localhost';
FLUSH PRIVILEGES;
SQL

# IMAP for the mail import: a dovecot instance of its own on 127.0.0.1:993 (IMAPS), with a
# certificate from a test CA that the system and Mono trust (Mono matches an IP host against the
# DNS names, hence DNS:127.0.0.1), and one mail user (passwd-file).
IMAP_USER=k3mail
IMAP_PASS=k3mail
IMAP_CONF=/etc/dovecot/k3dbalhelper
if [ ! -f "$IMAP_CONF/dovecot.conf" ]; then
    mkdir -p "$IMAP_CONF" /var/lib/k3dbalhelper-mail
    chown mail:mail /var/lib/k3dbalhelper-mail
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=K3DBALHelper test CA" \
        -keyout "$IMAP_CONF/ca.key" -out "$IMAP_CONF/ca.pem" 2>/dev/null
    openssl req -newkey rsa:2048 -nodes -subj "/CN=localhost" \
        -keyout "$IMAP_CONF/server.key" -out "$IMAP_CONF/server.csr" 2>/dev/null
    printf 'subjectAltName=IP:127.0.0.1,DNS:127.0.0.1,DNS:localhost\nextendedKeyUsage=serverAuth\n' > "$IMAP_CONF/server.ext"
    openssl x509 -req -days 3650 -in "$IMAP_CONF/server.csr" -CA "$IMAP_CONF/ca.pem" -CAkey "$IMAP_CONF/ca.key" \
        -CAcreateserial -extfile "$IMAP_CONF/server.ext" -out "$IMAP_CONF/server.pem" 2>/dev/null
    cp "$IMAP_CONF/ca.pem" /usr/local/share/ca-certificates/k3dbalhelper-test-ca.crt
    update-ca-certificates >/dev/null 2>&1
    cert-sync --quiet /etc/ssl/certs/ca-certificates.crt
    echo "$IMAP_USER:{PLAIN}$IMAP_PASS" > "$IMAP_CONF/users"
    cat > "$IMAP_CONF/dovecot.conf" <<CONF
protocols = imap
listen = 127.0.0.1
base_dir = /run/dovecot-k3dbalhelper
instance_name = dovecot-k3dbalhelper
log_path = /var/log/dovecot-k3dbalhelper.log
ssl = required
ssl_cert = <$IMAP_CONF/server.pem
ssl_key = <$IMAP_CONF/server.key
ssl_dh = </usr/share/dovecot/dh.pem
auth_mechanisms = plain login
first_valid_uid = 8
mail_location = maildir:/var/lib/k3dbalhelper-mail/%u
passdb {
  driver = passwd-file
  args = scheme=PLAIN $IMAP_CONF/users
}
userdb {
  driver = static
  args = uid=mail gid=mail home=/var/lib/k3dbalhelper-mail/%u
}
service imap-login {
  inet_listener imap {
    port = 0
  }
  inet_listener imaps {
    port = 993
  }
}
CONF
fi
if ! (exec 3<>/dev/tcp/127.0.0.1/993) 2>/dev/null; then
    dovecot -c "$IMAP_CONF/dovecot.conf" </dev/null >/dev/null 2>&1 || { echo "dovecot does not start"; echo "0 passed, 1 failed"; exit 1; }
fi

if ! dotnet build K3DBALHelper.sln -c Debug -nologo -v q; then
    echo "build failed"
    echo "0 passed, 1 failed"
    exit 1
fi

RUNNER=$(ls -d "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
OUT=$(mktemp)
timeout 2700 xvfb-run -a mono "$RUNNER" tests/K3DBALHelper.Tests/bin/Debug/net48/K3DBALHelper.Tests.dll -noappdomain -parallel none 2>&1 | tee "$OUT"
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
