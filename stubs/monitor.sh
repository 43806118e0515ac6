#!/bin/sh
# Stand-in for the monitoring control program that MonitorBussiness starts: it runs until it is ended.
while true; do sleep 1; done
