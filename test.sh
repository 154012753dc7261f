#!/usr/bin/env bash
# Builds the module, serves a temporary copy of the application (Web.config and bin/) with a list
# of its own through nginx and fastcgi-mono-server4, as README's start command does, and asks it
# over HTTP.
set -u
root=$(cd "$(dirname "$0")" && pwd)
dotnet build "$root/src" -nologo -v q || exit 1
app=$(mktemp -d)
cp -r "$root/src/Web.config" "$root/src/bin" "$app/"
mkdir "$app/_config"
printf '%s\n' '/old;/new' '/old?a=1;/exact' '/dup;/first' '/dup;/second' '' '/lonely' \
  '/third;/kept;/extra' '/tagged;/new?from=old' > "$app/_config/redirections.csv"
fastcgi-mono-server4 /applications=/:"$app" /socket=tcp:127.0.0.1:9000 > "$app/mono.log" 2>&1 &
mono=$!
trap 'kill $mono $(cat "$app/nginx.pid" 2>/dev/null); wait $mono; rm -rf "$app"' EXIT
for _ in $(seq 60); do (exec 3<>/dev/tcp/127.0.0.1/9000) 2>/dev/null && break; sleep 1; done
nginx -p "$app" -c "$root/nginx.conf" || exit 1

pass=0 fail=0
# check NAME PATH STATUS LOCATION: the answer's status and exact Location header (empty for none).
check() {
  local got
  got=$(curl -s -o /dev/null -w '%{http_code} %header{location}' "http://127.0.0.1:8080$2")
  if [[ $got == "$3 $4" ]]; then pass=$((pass + 1)); echo "ok   $1"
  else fail=$((fail + 1)); echo "FAIL $1: got '$got', want '$3 $4'"; fi
}
check 'a listed address is redirected' /old 301 /new
check 'an unlisted address passes on' /elsewhere 404 ''
check 'path plus query wins over the path alone' '/old?a=1' 301 /exact
check 'a path-only match keeps the query' '/old?b=2' 301 '/new?b=2'
check 'the first entry for a source wins' /dup 301 /first
check 'a one-field line is skipped' /lonely 404 ''
check 'a kept query joins a target that has its own' '/tagged?b=2' 301 '/new?from=old&b=2'
check 'after an empty line, a third field is ignored' /third 301 /kept
echo "$pass passed, $fail failed"
((fail == 0))
