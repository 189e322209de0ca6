#!/usr/bin/env python3
"""Writes the placeholder animation packs of 002_Poison/Content/Animation.

Each pack (Animation/<Name>.json, the JSON layout SS6Animation and SSAS6Structs.cs read) has a
part "root" and one part "body" drawn from one flat-colour cell (Texture/<Name>Parts.xnb, via
tools/placeholder.py). Every clip moves the body a little so it can be seen to play; "Wasted"
tips it over and holds. Animation/ZOrders.json gets each pack's parts.
Edit PACKS (cell size, clips and their frame counts) and run: python3 tools/animation.py
"""
import json, math, os, sys

sys.path.insert(0, os.path.dirname(os.path.abspath(__file__)))
import placeholder

# name: (cell width, cell height, {clip: frames}); the cell pivot is its bottom centre, at the feet
PACKS = {
    "Tuna": (96, 128, {"Idle": 20, "Run": 12, "Attack_A": 16, "Attack_B": 16, "Wasted": 20}),
    "Tako": (128, 128, {"Idle": 20, "Attack_1": 20, "Wasted": 20}),
    "Snail": (96, 72, {"Idle": 20, "Wasted": 20}),
    "Fugu": (96, 96, {"Idle": 20, "Wasted": 20}),
    "Belladonna": (96, 128, {"Idle": 20, "Wasted": 20}),
    "Caterpillar": (128, 64, {"Idle": 20, "Wasted": 20}),
    "Cowbane": (96, 128, {"Idle": 20, "Wasted": 20}),
    "Duckbill": (128, 96, {"Idle": 20, "Wasted": 20}),
    "HexaCrown": (192, 256, {"Idle": 20, "Attack1": 20, "Attack2": 20, "Wasted": 20}),
    "Nettle": (96, 128, {"Idle": 20}),
    "SeaSerpent": (192, 96, {"Idle": 20, "Run": 12, "Wasted": 20}),
    "Scorpion": (128, 80, {"Idle": 20, "Run": 12, "Attack1": 16, "Wasted": 20}),
    "Snake": (128, 80, {"Idle": 20, "Attack2": 16, "Wasted": 20}),
    "WaspNest": (128, 128, {"Idle": 20}),
}

CELL_INDEX, POSITION_X, POSITION_Y, ROTATION_Z = 1 << 3, 1 << 4, 1 << 5, 1 << 11
BODY_FLAGS = CELL_INDEX | POSITION_X | POSITION_Y | ROTATION_Z


def body_pose(clip, i, n):
    t = i / n
    if clip == "Wasted":
        return 0, -min(1, 2 * t) * 20, min(1, 2 * t) * 90
    if clip.startswith("Attack"):
        return 12 * math.sin(math.pi * t), 0, -30 * math.sin(math.pi * t)
    if clip == "Run":
        return 0, 6 * abs(math.sin(2 * math.pi * t)), 8
    return 0, 3 * math.sin(2 * math.pi * t), 0


def pack(name, w, h, clips):
    animations = []
    for clip, n in clips.items():
        frames = []
        for i in range(n):
            x, y, r = body_pose(clip, i, n)
            frames.append({"frameData": [0, 0, 0, 1, BODY_FLAGS, 0, 0, round(x, 2), round(y, 2), round(r, 2)]})
        animations.append({
            "AnimationInitialData": [
                {"cellIndex": -1, "index": 0, "opacity": 255, "pivotX": 0, "pivotY": 0, "positionX": 0,
                 "positionY": 0, "priority": 0, "rotationZ": 0, "size_X": 0, "size_Y": 0},
                {"cellIndex": 0, "index": 1, "opacity": 255, "pivotX": 0, "pivotY": 0, "positionX": 0,
                 "positionY": 0, "priority": 1, "rotationZ": 0, "size_X": w, "size_Y": h}],
            "canvasPvotX": 0, "canvasPvotY": 0, "canvasSizeH": h, "canvasSizeW": w,
            "startFrames": 0, "endFrames": n - 1, "totalFrames": n, "fps": 30, "reserved": 0,
            "name": clip, "frameDataIndexArray": frames})
    return {
        "version": 1, "flags": 0, "numAnimePacks": 1, "numCells": 1,
        "Cell": [{"CellMap": {"imagePath": name + "Parts.png", "index": 0, "name": name + "Parts"},
                  "name": name, "indexInCellMap": 0, "x": 0, "y": 0, "width": w, "height": h,
                  "pivot_x": 0, "pivot_y": -0.5, "u1": 0, "v1": 0, "u2": 1, "v2": 1}],
        "AnimePackData": [{
            "name": name, "numParts": 2, "numAnimations": len(animations),
            "PartData": [{"index": 0, "name": "root", "parentIndex": -1, "type": 0},
                         {"index": 1, "name": "body", "parentIndex": 0, "type": 1}],
            "AnimationData": animations}],
    }


def main():
    folder = os.path.join(placeholder.CONTENT, "Animation")
    os.makedirs(folder, exist_ok=True)
    zorders = {}
    for name, (w, h, clips) in PACKS.items():
        text = json.dumps(pack(name, w, h, clips), separators=(",", ":")) + "\n"
        with open(os.path.join(folder, name + ".json"), "w") as f:
            f.write(text)
        zorders[name] = {"root": {"left": 0, "right": 0}, "body": {"left": 1, "right": 1}}
        placeholder.put(f"Texture/{name}Parts.xnb", placeholder.texture(w, h, placeholder.colour(name, None)))
    with open(os.path.join(folder, "ZOrders.json"), "w") as f:
        f.write(json.dumps(zorders, indent=1) + "\n")


if __name__ == "__main__":
    main()
