#!/usr/bin/env bash
# Start: runs DALVEDEX under Mono on the URL in $1, with the stand-ins of this folder.
# StubServer plays every server (the program's fixed hosts reach it through http_proxy),
# StubCA.dll is the only plug-in. The working folder is ./work (PORT and WORK change them).
set -e
here=$(cd "$(dirname "$0")" && pwd)
root=$(dirname "$here")
port=${PORT:-8765}
bin=$root/src/bin/Release/net48
server=$here/StubServer/bin/Release/net48/StubServer.exe
if [ ! -f "$bin/DALVEDEX.exe" ] || [ ! -f "$server" ]; then
  dotnet build "$root/DALVEDEX.slnx" -c Release >&2
fi
# Application.StartupPath + "\\Plugins" is, under Mono, the folder "net48\Plugins" beside net48
rm -rf "$bin\\Plugins" && mkdir -p "$bin\\Plugins"
cp "$here/StubCA/bin/Release/net48/StubCA.dll" "$bin\\Plugins/"

work=${WORK:-$root/work}
mkdir -p "$work" /dalvedex/up
cd "$work"
# FrmUp saves c:\dalvedex\up\<id>_<version>.exe as one file name in the working folder,
# and Mono, dropping the drive, starts /dalvedex/up/<id>_<version>.exe: link the one to the other
grep -o '"[A-Za-z0-9]*" *: *"[0-9.][0-9.]*"' "$here/LastVersion.json" | tr -d '" ' | while IFS=: read -r id version; do
  [ "$id" = version ] || ln -sfn "$PWD/c:\\dalvedex\\up\\${id}_${version}.exe" "/dalvedex/up/${id}_${version}.exe"
done

# the update server is https: StubServer answers CONNECT with a certificate for updates.example,
# made here and trusted only by this start's Mono (its user store in ./work/config)
export XDG_CONFIG_HOME=$PWD/config
if [ ! -f updates.pfx ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=updates.example \
    -addext subjectAltName=DNS:updates.example -keyout updates.key -out updates.crt 2>/dev/null
  openssl pkcs12 -export -passout pass: -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1 \
    -inkey updates.key -in updates.crt -out updates.pfx
  cert-sync --quiet --user updates.crt
fi

mono "$server" "$port" "$here" "$PWD/updates.pfx" &
pid=$!
trap 'kill $pid' EXIT
sleep 1
http_proxy=http://127.0.0.1:$port mono "$bin/DALVEDEX.exe" "$1"
