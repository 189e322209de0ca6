#!/bin/sh
# Builds the three fonts the game loads from one stand-in description (DejaVu Sans Bold, ASCII)
# with dotnet-mgcb 3.8.3 (dotnet tool install -g dotnet-mgcb --version 3.8.3; needs fonts-dejavu-core).
set -e
cd "$(dirname "$0")"
out=../../002_Poison/Content/Font
mgcb /platform:DesktopGL /outputDir:"$out" /intermediateDir:/tmp/mgcb-fonts \
  /importer:FontDescriptionImporter /processor:FontDescriptionProcessor /build:"roundedM+1c-Bold-24.spritefont"
cp "$out/roundedM+1c-Bold-24.xnb" "$out/roundedM+1c-Bold-24BookName.xnb"
cp "$out/roundedM+1c-Bold-24.xnb" "$out/roundedM+1c-Bold-24BookDescription.xnb"
