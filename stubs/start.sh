#!/usr/bin/env bash
# Builds the app, serves the coupon site's sample data on 127.0.0.1:8642, runs the phone stand-in
# with http_proxy pointed there, and stops the site when the phone ends.
set -e
cd "$(dirname "$0")"
dotnet build CouponSite -v q && dotnet build Phone -v q
dotnet CouponSite/bin/Debug/net10.0/CouponSite.dll CouponSite/site 8642 & site=$!
trap 'kill $site' EXIT
until (: > /dev/tcp/127.0.0.1/8642) 2>/dev/null; do sleep 0.2; done
http_proxy=http://127.0.0.1:8642 dotnet Phone/bin/Debug/net10.0/Phone.dll
