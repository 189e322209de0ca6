#!/usr/bin/env python3
"""Writes 002_Poison/Content/Shader/Basic.xnb: the engine's "Shader\\Basic" effect.

The XNB holds one MGFX effect (version 10, profile 0 = OpenGL/GLSL) as MonoGame 3.8.3
DesktopGL reads it (Effect.ReadEffect, Shader, ConstantBuffer, EffectPass). The effect has one
technique with one pass for VertexPositionColorTexture vertices:
  parameter 0  float4x4 Transform  (pixel -> clip matrix, XNA row-vector convention)
  parameter 1  Texture2D Texture   (bound to texture unit 0 by the pass)
  vertex:  position * Transform, then MonoGame's posFixup and D3D->GL depth remap
  pixel:   texture sample * vertex colour
Usage: python3 tools/mgfx.py   (paths are relative to the repository root)
"""
import struct
from pathlib import Path

OUT = Path(__file__).resolve().parent.parent / "002_Poison/Content/Shader/Basic.xnb"

# EffectParameter.SetValue(Matrix) stores the matrix transposed, and the constant buffer copies
# those 16 floats as four vec4s: row i of the uniform is column i of the XNA matrix. So with
# XNA's row vector convention (p * M), clip component i is dot(p, uTransform[i]).
# MonoGame sets `posFixup` on every draw: y = -1 when a render target is bound (GL's
# bottom-up framebuffer), zw = half-pixel offset. z goes from D3D's 0..1 to GL's -1..1.
VERTEX_GLSL = """\
#ifdef GL_ES
precision highp float;
#endif
uniform vec4 uTransform[4];
uniform vec4 posFixup;
attribute vec4 aPosition;
attribute vec4 aColor;
attribute vec4 aTexCoord;
varying vec4 vColor;
varying vec2 vTexCoord;
void main()
{
    gl_Position = vec4(dot(aPosition, uTransform[0]), dot(aPosition, uTransform[1]),
                       dot(aPosition, uTransform[2]), dot(aPosition, uTransform[3]));
    vColor = aColor;
    vTexCoord = aTexCoord.xy;
    gl_Position.y = gl_Position.y * posFixup.y;
    gl_Position.xy += posFixup.zw * gl_Position.ww;
    gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
"""

PIXEL_GLSL = """\
#ifdef GL_ES
precision mediump float;
#endif
uniform sampler2D uTexture;
varying vec4 vColor;
varying vec2 vTexCoord;
void main()
{
    gl_FragColor = texture2D(uTexture, vTexCoord) * vColor;
}
"""

# Enum values from MonoGame.
CLASS_MATRIX, CLASS_OBJECT = 2, 3                  # EffectParameterClass
TYPE_SINGLE, TYPE_TEXTURE2D = 3, 7                 # EffectParameterType
USAGE_POSITION, USAGE_COLOR, USAGE_TEXCOORD = 0, 1, 2  # VertexElementUsage
SAMPLER_2D = 0                                     # Shader.SamplerType

PARAM_TRANSFORM, PARAM_TEXTURE = 0, 1


def u8(v): return struct.pack("<B", v)
def i16(v): return struct.pack("<h", v)
def u16(v): return struct.pack("<H", v)
def i32(v): return struct.pack("<i", v)
def boolean(v): return u8(1 if v else 0)


def uleb(n):
    """7-bit encoded int, as BinaryWriter writes string lengths and XNB counts."""
    out = bytearray()
    while True:
        b, n = n & 0x7F, n >> 7
        out.append(b | (0x80 if n else 0))
        if not n:
            return bytes(out)


def string(s):
    data = s.encode("utf-8")
    return uleb(len(data)) + data


def shader(is_vertex, glsl, samplers=(), cbuffers=(), attributes=()):
    code = glsl.encode("ascii")
    out = boolean(is_vertex) + i32(len(code)) + code
    out += u8(len(samplers))
    for name, param in samplers:
        # type, texture slot, sampler slot, no sampler state (the device's state is used),
        # GLSL uniform name, index of the effect parameter holding the texture.
        out += u8(SAMPLER_2D) + u8(0) + u8(0) + boolean(False) + string(name) + u8(param)
    out += u8(len(cbuffers)) + b"".join(u8(c) for c in cbuffers)
    out += u8(len(attributes))
    for name, usage, index in attributes:
        out += string(name) + u8(usage) + u8(index) + i16(0)  # location is looked up at link
    return out


def parameter(cls, typ, name, rows=0, cols=0, values=()):
    out = u8(cls) + u8(typ) + string(name) + string("")  # name, semantic
    out += i32(0) + u8(rows) + u8(cols)                   # annotations, rows, columns
    out += i32(0) + i32(0)                                # array elements, struct members
    return out + b"".join(struct.pack("<f", v) for v in values)


def effect_body():
    identity = [1.0 if r == c else 0.0 for r in range(4) for c in range(4)]
    body = i32(1)  # constant buffers: the GLSL uniform array name, 64 bytes, Transform at 0
    body += string("uTransform") + i16(64) + i32(1) + i32(PARAM_TRANSFORM) + u16(0)
    body += i32(2)  # shaders
    body += shader(True, VERTEX_GLSL, cbuffers=[0], attributes=[
        ("aPosition", USAGE_POSITION, 0),
        ("aColor", USAGE_COLOR, 0),
        ("aTexCoord", USAGE_TEXCOORD, 0)])
    body += shader(False, PIXEL_GLSL, samplers=[("uTexture", PARAM_TEXTURE)])
    body += i32(2)  # parameters, in PARAM_* order
    body += parameter(CLASS_MATRIX, TYPE_SINGLE, "Transform", 4, 4, identity)
    body += parameter(CLASS_OBJECT, TYPE_TEXTURE2D, "Texture")
    body += i32(1) + string("Basic") + i32(0)  # one technique, no annotations
    body += i32(1) + string("P0") + i32(0)     # one pass, no annotations
    body += i32(0) + i32(1)                    # vertex shader 0, pixel shader 1
    body += boolean(False) * 3                 # no blend, depth-stencil or rasterizer state
    return body


def fnv1a(data):
    h = 0x811C9DC5
    for b in data:
        h = ((h ^ b) * 0x01000193) & 0xFFFFFFFF
    return h


def mgfx():
    body = effect_body()
    # The effect key names this effect in GraphicsDevice.EffectCache, so it must differ from
    # every other effect's; a hash of the body does that. The reader checks the "MGFX" tail.
    return b"MGFX" + u8(10) + u8(0) + struct.pack("<I", fnv1a(body)) + body + b"MGFX"


def xnb(payload):
    content = uleb(1) + string("Microsoft.Xna.Framework.Content.EffectReader") + i32(0)
    content += uleb(0)                        # shared resources
    content += uleb(1) + i32(len(payload)) + payload  # reader index 1 (0 means null)
    head = b"XNB" + b"d" + u8(5) + u8(0)      # DesktopGL, XNB version 5, no flags
    return head + i32(len(head) + 4 + len(content)) + content


if __name__ == "__main__":
    OUT.parent.mkdir(parents=True, exist_ok=True)
    data = xnb(mgfx())
    OUT.write_bytes(data)
    print(f"wrote {OUT} ({len(data)} bytes)")
