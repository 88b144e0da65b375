#!/bin/sh
# Runs the Mac installer here (built against the macOS stand-in, stubs/MacOS) without touching this machine:
# in its own PID namespace (so "Velnelor"/"Velnelor Note" processes it kills are only its own) and on a
# throw-away overlay of the root file system (so /Applications, the report under ~/Library/Logs and the
# "open" it runs stay inside). Needs root (unshare, mount). Usage: sh src/Mac/run-isolated.sh [payload-dir]
# payload-dir holds Velnelor.app and "Velnelor Note.app" (copied to the bundle's Contents/dist); without it
# the installer stops at the copy and shows its failure alert. Exits 1 if the install report has errors.
set -e
if [ "$1" != "--inside" ]; then
    here=$(cd "$(dirname "$0")" && pwd)
    dotnet build "$here/VelnelorInstaller.csproj" -v q -nologo
    scratch=$(mktemp -d)
    status=0
    unshare --pid --fork --mount-proc --mount sh "$here/run-isolated.sh" --inside "$scratch" "$here/bin/Debug/net10.0" "${1:+$(cd "$1" && pwd)}" || status=$?
    rmdir "$scratch"
    exit $status
fi

scratch=$2 bin=$3 payload=$4
mount -t tmpfs tmpfs "$scratch"
mkdir "$scratch/upper" "$scratch/work" "$scratch/root"
mount -t overlay overlay -o "lowerdir=/,upperdir=$scratch/upper,workdir=$scratch/work" "$scratch/root"
root=$scratch/root
mount -t proc proc "$root/proc"
mount --rbind /dev "$root/dev"
rm -rf "$root/opt/velnelor-installer" && mkdir -p "$root/opt/velnelor-installer/Contents/dist" "$root/tmp/home"
cp -r "$bin/." "$root/opt/velnelor-installer/"
[ -n "$payload" ] && cp -r "$payload/." "$root/opt/velnelor-installer/Contents/dist/"
# macOS's "open" is recorded instead of run.
rm -f "$root/usr/bin/open"
printf '#!/bin/sh\necho "open $*" >> /tmp/open.log\n' > "$root/usr/bin/open" && chmod +x "$root/usr/bin/open"

chroot "$root" sh -c '
    cd /tmp && HOME=/tmp/home dotnet /opt/velnelor-installer/VelnelorInstaller.dll
    echo "--- install report"; cat /tmp/home/Library/Logs/Velnelor/Velnelor/install-report-*.log
    echo "--- open calls"; cat /tmp/open.log 2>/dev/null || true
    echo "--- /Applications"; find /Applications 2>/dev/null | sort
    ! grep -q " - ERROR - " /tmp/home/Library/Logs/Velnelor/Velnelor/install-report-*.log'
