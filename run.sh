#!/usr/bin/env bash
# Installs Mono and searchd when missing, starts searchd on this machine with sphinx/sphinx.conf
# (data in a temporary folder), builds, then runs the tests (./run.sh test) or the example
# (./run.sh example [statement ...]), and stops searchd.
set -eu
cd "$(dirname "$0")"
missing=""
command -v mono >/dev/null || missing="$missing mono-devel"
command -v searchd >/dev/null || missing="$missing sphinxsearch"
if [ -n "$missing" ]; then
	apt-get update
	DEBIAN_FRONTEND=noninteractive apt-get install -y $missing
fi

export SPHINX_HOST=${SPHINX_HOST:-localhost} SPHINX_QL_PORT=${SPHINX_QL_PORT:-19306} SPHINX_API_PORT=${SPHINX_API_PORT:-19312}
data=$(mktemp -d)
sed -e "s|@DATA@|$data|g" -e "s|@QL_PORT@|$SPHINX_QL_PORT|g" -e "s|@API_PORT@|$SPHINX_API_PORT|g" sphinx/sphinx.conf >"$data/sphinx.conf"
searchd --config "$data/sphinx.conf" >"$data/start.log"
trap 'searchd --config "$data/sphinx.conf" --stopwait >/dev/null 2>&1; rm -rf "$data"' EXIT

dotnet build tests/SelriNex.Tests -nologo -v q
dotnet build example -nologo -v q
case "${1:-test}" in
test)
	runner=$(dotnet nuget locals global-packages --list | sed 's/^[^:]*: *//')xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
	mono "$runner" tests/SelriNex.Tests/bin/Debug/net48/SelriNex.Tests.dll
	;;
example)
	shift
	mono example/bin/Debug/net48/SelriNex.Example.exe "$SPHINX_HOST" "$SPHINX_QL_PORT" "$SPHINX_API_PORT" "$@"
	;;
esac
