#!/usr/bin/env bash
# Builds the launcher, then for each case runs the .exe with mono under Xvfb from a fresh folder.
cd "$(dirname "$0")/.."
dotnet build -nologo -v q || exit 1
base=$(mktemp -d)
trap 'rm -rf "$base"' EXIT
pass=0 fail=0
link='bravedor-blender://import?id=7&name=chair&lod=2'

# A fresh folder $d with the .exe, the stand-in script and this machine's interpreter path.
setup() {
  d=$(mktemp -d -p "$base")
  cp bin/Debug/net48/BridgeLauncher.exe stubs/launcher.py "$d"
  python3 -c 'import sys; print(sys.executable)' > "$d/python-path.txt"
}

# run DIALOG ARG...: runs the .exe in $d, closes the error dialog when DIALOG is 1, prints the exit code.
run() {
  xvfb-run -a bash -c 'timeout 60 mono "$0/BridgeLauncher.exe" "${@:2}" &
    if (($1)); then timeout 30 xdotool search --sync --name "^RENLELIX Studio Blender Bridge$" key Return 2>/dev/null || echo no dialog; fi
    wait $!; echo $?' "$d" "$@"
}

check() {
  if [ "$2" = "$3" ]; then pass=$((pass + 1)); else fail=$((fail + 1)); echo "FAIL $1: expected [$2], got [$3]"; fi
}

# refused TYPE ARG...: the run logs TYPE, shows the dialog, exits 1 and hands nothing on.
refused() {
  check "$1 ${2:0:60}" "1|$1|" "$(run 1 "${@:2}")|$(cat "$d/launcher-error.txt")|$(cat "$d/handoff.txt" 2>/dev/null)"
}

# handoff: both prefix forms reach the stand-in, isolated, in the .exe's folder.
for l in "$link" "${link/import?/import/?}"; do
  setup
  rc=$(run 0 "$l")
  for i in {1..50}; do [ -s "$d/handoff.txt" ] && break; sleep 0.1; done
  check "$l" "0|1 $l|" "$rc|$(cat "$d/handoff.txt")|$(cat "$d/launcher-error.txt" 2>/dev/null)"
done

# refused link
printf -v long '%-16385s' "$link&pad="
setup; refused ArgumentException
setup; refused ArgumentException "${link/blender/maya}"
setup; refused ArgumentException "${long// /a}"
setup; refused ArgumentException "$link&note=\"x\""

# broken install
setup; rm "$d/launcher.py"; refused FileNotFoundException "$link"
setup; echo "$d/none" > "$d/python-path.txt"; refused FileNotFoundException "$link"

echo "$pass passed, $fail failed"
((fail == 0))
