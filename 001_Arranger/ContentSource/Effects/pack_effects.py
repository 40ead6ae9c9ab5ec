#!/usr/bin/env python3
# Packs the GLSL pixel shaders beside this file into OpenGL effects in MonoGame 3.8.1's compiled
# effect format (MGFX version 10, profile 0 = OpenGL), each inside an .xnb that ContentManager
# reads with EffectReader. The layout follows MonoGame's 2MGFX writer (EffectObject.writer.cs,
# ShaderData.writer.cs, ConstantBufferData.writer.cs) and Effect.ReadEffect.
# Each effect has one pixel shader and no vertex shader, so SpriteBatch's vertex shader is used.
# Usage: python3 pack_effects.py [output folder]   (default: ../../Content/Effects)
import os
import struct
import sys

SCALAR, VECTOR, OBJECT = 0, 1, 3        # EffectParameterClass
SINGLE, TEXTURE2D = 3, 7                # EffectParameterType
WRAP = 0                                # TextureAddressMode.Wrap

# asset name: (GLSL file, technique, parameters, samplers)
# parameter: (name, class, type, rows, columns, array elements, byte offset in ps_uniforms_vec4 or None)
# sampler: (GLSL uniform, texture slot, parameter index, address mode or None for the device's state)
EFFECTS = {
    "Distortion": ("Distortion.frag", "Distortion", [
        ("fTimer", SCALAR, SINGLE, 1, 1, 0, 0),
        ("TextureSampler", OBJECT, TEXTURE2D, 0, 0, 0, None),
    ], [("ps_s0", 0, 1, None)]),
    "GaussianBlur": ("GaussianBlur.frag", "GaussianBlur", [
        ("weights", SCALAR, SINGLE, 1, 1, 15, 0),
        ("offsets", VECTOR, SINGLE, 1, 2, 15, 15 * 16),
        ("colorMapTexture", OBJECT, TEXTURE2D, 0, 0, 0, None),
    ], [("ps_s0", 0, 2, None)]),
    "refraction": ("refraction.frag", "Refraction", [
        ("DisplacementScroll", VECTOR, SINGLE, 1, 2, 0, 0),
        ("DisplacementIntensity", SCALAR, SINGLE, 1, 1, 0, 16),
        ("DisplacementTexScale", SCALAR, SINGLE, 1, 1, 0, 32),
        ("MainSampler", OBJECT, TEXTURE2D, 0, 0, 0, None),
        ("DisplacementSampler", OBJECT, TEXTURE2D, 0, 0, 0, None),
    ], [("ps_s0", 0, 3, None), ("ps_s1", 1, 4, WRAP)]),
}

READER = "Microsoft.Xna.Framework.Content.EffectReader, MonoGame.Framework, Version=3.8.1.303, Culture=neutral, PublicKeyToken=null"


def i32(v):
    return struct.pack("<i", v)


def u7(v):
    out = b""
    while v >= 0x80:
        out += bytes([(v & 0x7F) | 0x80])
        v >>= 7
    return out + bytes([v])


def text(s):
    data = s.encode("utf-8")
    return u7(len(data)) + data


def fnv_hash(data):
    # MonoGame.Framework.Utilities.Hash.ComputeHash, in Int32 arithmetic.
    def wrap(v):
        v &= 0xFFFFFFFF
        return v - 0x100000000 if v & 0x80000000 else v
    h = wrap(2166136261)
    for b in data:
        h = wrap((h ^ b) * 16777619)
    h = wrap(h + (h << 13))
    h = wrap(h ^ (h >> 7))
    h = wrap(h + (h << 3))
    h = wrap(h ^ (h >> 17))
    h = wrap(h + (h << 5))
    return h


def parameter(name, class_, type_, rows, columns, elements):
    out = bytes([class_, type_]) + text(name) + text("") + i32(0) + bytes([rows, columns])
    out += i32(elements)
    for _ in range(elements):
        out += parameter("", class_, type_, rows, columns, 0)
    out += i32(0)
    if elements == 0 and type_ == SINGLE:
        out += b"\0" * (4 * rows * columns)
    return out


def effect(glsl, technique, params, samplers):
    body = b""
    uniforms = [(i, p[6]) for i, p in enumerate(params) if p[6] is not None]
    size = max(p[6] + 16 * max(p[5], 1) for p in params if p[6] is not None)
    body += i32(1) + text("ps_uniforms_vec4") + struct.pack("<h", size) + i32(len(uniforms))
    for index, offset in uniforms:
        body += i32(index) + struct.pack("<H", offset)
    code = glsl.encode("ascii")
    body += i32(1) + b"\0" + i32(len(code)) + code + bytes([len(samplers)])
    for uniform, slot, index, address in samplers:
        body += bytes([0, slot, slot])
        if address is None:
            body += b"\0"
        else:
            body += b"\1" + bytes([address] * 3) + b"\xff" * 4 + b"\0" + i32(4) + i32(0) + struct.pack("<f", 0)
        body += text(uniform) + bytes([index])
    body += bytes([1, 0]) + bytes([0])
    body += i32(len(params))
    for p in params:
        body += parameter(*p[:6])
    body += i32(1) + text(technique) + i32(0)
    body += i32(1) + text("P0") + i32(0) + i32(-1) + i32(0) + b"\0\0\0"
    return b"MGFX" + bytes([10, 0]) + i32(fnv_hash(body)) + body + b"MGFX"


def xnb(mgfx):
    content = u7(1) + text(READER) + i32(0) + u7(0) + u7(1) + i32(len(mgfx)) + mgfx
    return b"XNB" + b"d" + bytes([5, 0]) + i32(10 + len(content)) + content


def main():
    here = os.path.dirname(os.path.abspath(__file__))
    target = sys.argv[1] if len(sys.argv) > 1 else os.path.join(here, "..", "..", "Content", "Effects")
    os.makedirs(target, exist_ok=True)
    for asset, (source, technique, params, samplers) in EFFECTS.items():
        with open(os.path.join(here, source), encoding="ascii") as f:
            glsl = f.read()
        with open(os.path.join(target, asset + ".xnb"), "wb") as f:
            f.write(xnb(effect(glsl, technique, params, samplers)))
        print(asset + ".xnb")


if __name__ == "__main__":
    main()
