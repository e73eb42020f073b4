#!/bin/sh
# Builds the native replacement of the Theora video plug-in as libtheoraplugin.i686.so beside this script.
cd "$(dirname "$0")" && gcc -shared -fPIC -O2 -Wall -o libtheoraplugin.i686.so theoraplugin.c -ltheoradec -logg
