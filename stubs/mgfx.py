#!/usr/bin/env python3
"""Stand-in for MonoGame's effect compiler (mgfxc), which runs on Linux only through Wine.

Writes an effect's OpenGL MGFX .xnb, as MonoGame 3.8.3 reads it, from a GLSL pixel shader
and the names of the effect's float parameters: one technique, one pass, SpriteBatch's own
vertex shader. Parameter i is uploaded to ps_uniforms_vec4[i].x of the shader.

Usage: mgfx.py SHADER.glsl OUT.xnb [FLOAT_PARAMETER ...]"""
import hashlib
import struct
import sys


def text(value):
    # A 7-bit-encoded length, then UTF-8, as .NET's BinaryWriter writes a string.
    data = value.encode()
    size, prefix = len(data), b''
    while size >= 0x80:
        prefix += bytes([size & 0x7f | 0x80])
        size >>= 7
    return prefix + bytes([size]) + data


def mgfx(glsl, names):
    body = struct.pack('<i', 1) + text('ps_uniforms_vec4') + struct.pack('<hi', 16 * len(names), len(names))
    body += b''.join(struct.pack('<iH', i, 16 * i) for i in range(len(names)))
    # One pixel shader: no samplers, constant buffer 0, no vertex attributes.
    body += struct.pack('<i?i', 1, False, len(glsl)) + glsl + bytes([0, 1, 0, 0])
    body += struct.pack('<i', len(names))
    for name in names:
        body += bytes([0, 3]) + text(name) + text('') + struct.pack('<iBBiif', 0, 1, 1, 0, 0, 0.0)
    body += struct.pack('<i', 1) + text('Technique1') + struct.pack('<ii', 0, 1)
    body += text('Pass1') + struct.pack('<iii???', 0, -1, 0, False, False, False)
    key = struct.unpack('<i', hashlib.md5(body).digest()[:4])[0]
    return b'MGFX' + bytes([10, 0]) + struct.pack('<i', key) + body + b'MGFX'


def xnb(effect):
    content = bytes([1]) + text('Microsoft.Xna.Framework.Content.EffectReader') + struct.pack('<i', 0)
    content += bytes([0, 1]) + struct.pack('<i', len(effect)) + effect
    return b'XNBd' + bytes([5, 0]) + struct.pack('<i', 10 + len(content)) + content


if __name__ == '__main__':
    with open(sys.argv[1], 'rb') as source:
        glsl = source.read()
    with open(sys.argv[2], 'wb') as out:
        out.write(xnb(mgfx(glsl, sys.argv[3:])))
