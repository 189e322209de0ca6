#!/usr/bin/env python3
"""Writes the blank placeholder content of 002_Poison/Content (art and sound that is missing).

Every line of tools/placeholders/*.txt names one asset:
  texture <asset> <width> <height> [rrggbbaa]   one flat-colour Texture2D xnb
  atlas <asset> [rrggbbaa]                      a flat-colour Texture2D xnb covering every
                                                rectangle of the asset's .xml index
  se <asset>                                    a SoundEffect xnb of 0.1 s of silence
  ogg <asset> <seconds>                         an Ogg Vorbis file of silence (needs oggenc)
A colour left out is made from the asset's name. Textures are stored LZ4-compressed, as
MonoGame's content reader accepts them; a file is rewritten only when its bytes change.
"""
import glob, hashlib, os, re, struct, subprocess, sys, tempfile, wave

ROOT = os.path.dirname(os.path.dirname(os.path.abspath(__file__)))
CONTENT = os.path.join(ROOT, "002_Poison", "Content")


def write7(n):
    out = bytearray()
    while n >= 0x80:
        out.append((n & 0x7F) | 0x80)
        n >>= 7
    out.append(n)
    return bytes(out)


def string(s):
    b = s.encode("utf-8")
    return write7(len(b)) + b


def lz4_block(data):
    """Greedy LZ4 block compression (the raw block format, no frame)."""
    n = len(data)
    out = bytearray()
    table = {}
    i = anchor = 0

    def length_bytes(v):
        out.extend(b"\xff" * (v // 255))
        out.append(v % 255)

    def emit(literals, offset=None, match=0):
        lit = len(literals)
        token = (min(lit, 15) << 4) | (min(match - 4, 15) if offset else 0)
        out.append(token)
        if lit >= 15:
            length_bytes(lit - 15)
        out.extend(literals)
        if offset:
            out.extend(struct.pack("<H", offset))
            if match - 4 >= 15:
                length_bytes(match - 4 - 15)

    while i < n - 12:
        key = bytes(data[i:i + 4])
        j = table.get(key)
        table[key] = i
        if j is not None and i - j <= 0xFFFF:
            m = 4
            end = n - 5 - i
            step = 4096
            while m < end:
                k = min(step, end - m)
                if data[j + m:j + m + k] == data[i + m:i + m + k]:
                    m += k
                    continue
                while m < end and data[j + m] == data[i + m]:
                    m += 1
                break
            emit(data[anchor:i], i - j, m)
            i += m
            anchor = i
        else:
            i += 1
    emit(data[anchor:])
    return bytes(out)


def xnb(reader, payload, compress=False):
    body = write7(1) + string(reader) + struct.pack("<i", 0) + write7(0) + write7(1) + payload
    if compress:
        packed = lz4_block(body)
        return b"XNBd\x05\x40" + struct.pack("<ii", 14 + len(packed), len(body)) + packed
    return b"XNBd\x05\x00" + struct.pack("<i", 10 + len(body)) + body


def colour(asset, given):
    if given:
        return bytes.fromhex(given)
    h = hashlib.md5(asset.encode()).digest()
    return bytes([64 + h[0] % 160, 64 + h[1] % 160, 64 + h[2] % 160, 255])


def texture(w, h, rgba):
    pixels = rgba * (w * h)
    payload = struct.pack("<iIII", 0, w, h, 1) + struct.pack("<I", len(pixels)) + pixels
    return xnb("Microsoft.Xna.Framework.Content.Texture2DReader", payload, compress=True)


def atlas_size(asset):
    text = open(os.path.join(CONTENT, asset + ".xml"), encoding="utf-8").read()
    w = h = 1
    for m in re.finditer(r"<\w+\s[^>]*>", text):
        a = dict(re.findall(r'(\w+)="([^"]*)"', m.group(0)))
        if "x" in a and "w" in a:
            w = max(w, int(a["x"]) + int(a["w"]))
            h = max(h, int(a["y"]) + int(a["h"]))
    return w, h


def sound_effect(seconds=0.1, rate=22050):
    fmt = struct.pack("<HHIIHH", 1, 1, rate, rate * 2, 2, 16)
    data = b"\0\0" * int(rate * seconds)
    payload = (struct.pack("<i", len(fmt)) + fmt + struct.pack("<i", len(data)) + data
               + struct.pack("<iii", 0, len(data) // 2, int(seconds * 1000)))
    return xnb("Microsoft.Xna.Framework.Content.SoundEffectReader", payload)


def ogg(seconds, rate=44100):
    with tempfile.TemporaryDirectory() as tmp:
        wav = os.path.join(tmp, "s.wav")
        with wave.open(wav, "wb") as w:
            w.setnchannels(2)
            w.setsampwidth(2)
            w.setframerate(rate)
            w.writeframes(b"\0\0\0\0" * int(rate * seconds))
        subprocess.run(["oggenc", "-Q", "-q", "0", "-o", wav + ".ogg", wav], check=True)
        return open(wav + ".ogg", "rb").read()


def put(relative, data):
    path = os.path.join(CONTENT, relative)
    if os.path.exists(path) and (relative.endswith(".ogg") or open(path, "rb").read() == data):
        return
    os.makedirs(os.path.dirname(path), exist_ok=True)
    with open(path, "wb") as f:
        f.write(data)
    print("wrote", relative)


def main():
    for manifest in sorted(glob.glob(os.path.join(ROOT, "tools", "placeholders", "*.txt"))):
        for line in open(manifest, encoding="utf-8"):
            words = line.split()
            if not words or words[0].startswith("#"):
                continue
            kind, asset = words[0], words[1]
            if kind == "texture":
                w, h = int(words[2]), int(words[3])
                put(asset + ".xnb", texture(w, h, colour(asset, words[4] if len(words) > 4 else None)))
            elif kind == "atlas":
                w, h = atlas_size(asset)
                put(asset + ".xnb", texture(w, h, colour(asset, words[2] if len(words) > 2 else None)))
            elif kind == "se":
                put(asset + ".xnb", sound_effect())
            elif kind == "ogg":
                put(asset, ogg(float(words[2])))
            else:
                sys.exit(f"{manifest}: unknown kind {kind}")


if __name__ == "__main__":
    main()
