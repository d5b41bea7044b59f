#!/bin/sh
# Fetches restic 0.19 (Debian forky's package) into tools/linux-x64/restic, the path that
# ResticProc looks for. The machine's own apt setup is left untouched: apt runs with its own
# sources file, state and cache below a temporary folder.
set -e
cd "$(dirname "$0")/.."
bin=tools/linux-x64/restic
[ -x "$bin" ] && exit 0

# The mirror is the first one the machine's own apt sources name.
mirror=$(cat /etc/apt/sources.list.d/*.sources 2>/dev/null | sed -n 's/^URIs: *\([^ ]*\).*/\1/p' | grep -v security | head -n 1)
[ -n "$mirror" ] || mirror=$(cat /etc/apt/sources.list 2>/dev/null | sed -n 's/^deb \(\[[^]]*\] \)\{0,1\}\([^ ]*\).*/\2/p' | grep -v security | head -n 1)
[ -n "$mirror" ] || { echo "no apt mirror found in the machine's apt sources" >&2; exit 1; }

work=$(mktemp -d)
trap 'rm -rf "$work"' EXIT
mkdir -p "$work/lists/partial" "$work/archives/partial" "$work/etc/preferences.d" "$work/etc/sources.list.d"
echo "deb [signed-by=/usr/share/keyrings/debian-archive-keyring.gpg] $mirror forky main" > "$work/etc/sources.list"
opts="-o Dir::Etc=$work/etc -o Dir::Etc::sourcelist=$work/etc/sources.list -o Dir::Etc::sourceparts=$work/etc/sources.list.d
  -o Dir::Etc::preferencesparts=$work/etc/preferences.d -o Dir::State=$work -o Dir::State::lists=$work/lists
  -o Dir::State::status=/dev/null -o Dir::Cache=$work -o Dir::Cache::archives=$work/archives -o Debug::NoLocking=1 -o APT::Sandbox::User=root"
apt-get $opts update -qq
(cd "$work" && apt-get $opts download -qq restic)
dpkg-deb -x "$work"/restic_*.deb "$work/root"
mkdir -p "$(dirname "$bin")"
cp "$work/root/usr/bin/restic" "$bin"
chmod +x "$bin"
"$bin" version
