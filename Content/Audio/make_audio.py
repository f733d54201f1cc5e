#!/usr/bin/env python3
"""Writes the placeholder XACT files beside this script: Music_Archive.xgs (global settings),
Sound.xsb (one simple cue per name, each a simple sound) and two in-memory PCM wave banks,
BGM.xwb and SFX.xwb (bank names "BGM" and "SFX"), holding one plain sine tone per cue.
The layouts are the ones MonoGame's AudioEngine, SoundBank, WaveBank and XactSound read.
Run: python3 make_audio.py"""
import math
import os
import struct

MUSIC = ["Forgotten Land", "The Beast", "Station", "Caverns"]
EFFECTS = ["cursor", "decision", "cancel", "click", "laser2", "equip", "generator", "bite",
           "gun1", "Laser", "shotgun", "blaster", "spit", "growl", "hiss", "roar"]
# (name, max instances: 255 = no limit, 1 = a new sound stops the playing one, visibility flags)
CATEGORIES = [("Global", 255, 2), ("Default", 255, 2), ("Music", 1, 3)]
DEFAULT, MUSIC_CATEGORY = 1, 2
VOLUME = 180  # XACT's decibel byte: 180 is about gain 1
HERE = os.path.dirname(os.path.abspath(__file__))


def tone(freq, seconds, rate):
    """16-bit mono sine at a quarter of full scale, with 10 ms fades so it does not click."""
    n = int(seconds * rate)
    fade = int(0.01 * rate)
    out = bytearray()
    for i in range(n):
        env = min(1.0, i / fade, (n - 1 - i) / fade)
        out += struct.pack("<h", int(8000 * env * math.sin(2 * math.pi * freq * i / rate)))
    return bytes(out)


def name64(s):
    return s.encode("ascii").ljust(64, b"\0")


def wave_bank(bank_name, waves, rate):
    """XWB version 46: header, bank data segment, 24-byte entries, play region; no names."""
    header_size = 4 + 4 + 4 + 5 * 8
    data_size = 4 + 4 + 64 + 4 + 4 + 4 + 4 + 8
    meta_offset = header_size + data_size
    meta_size = 24 * len(waves)
    play_offset = meta_offset + meta_size
    play = bytearray()
    meta = bytearray()
    fmt = 0 | (1 << 2) | (rate << 5) | (2 << 23) | (1 << 31)  # PCM, mono, rate, align 2, 16-bit
    for w in waves:
        samples = len(w) // 2
        meta += struct.pack("<IIIIII", samples << 4, fmt, len(play), len(w), 0, 0)
        play += w
        play += b"\0" * (-len(play) % 4)
    segments = [(header_size, data_size), (meta_offset, meta_size), (0, 0), (0, 0),
                (play_offset, len(play))]
    out = b"WBND" + struct.pack("<ii", 46, 44)
    out += b"".join(struct.pack("<ii", o, l) for o, l in segments)
    out += struct.pack("<ii", 0, len(waves)) + name64(bank_name)
    out += struct.pack("<iiiiq", 24, 0, 4, 0, 0)
    return out + bytes(meta) + bytes(play)


def global_settings():
    """XGS: header, categories (10 bytes each), their names; no variables, curves or DSP."""
    header_size = 4 + 2 * 3 + 4 * 2 + 1 + 2 * 7 + 4 * 11
    cats = b"".join(struct.pack("<BHHBHBB", limit, 0, 0, 0, 0xFFFF, VOLUME, vis)
                    for _, limit, vis in CATEGORIES)
    names = b"".join(n.encode("ascii") + b"\0" for n, _, _ in CATEGORIES)
    cat_offset = header_size
    name_offset = cat_offset + len(cats)
    end = name_offset + len(names)
    out = b"XGSF" + struct.pack("<HHH", 46, 42, 0) + struct.pack("<II", 0, 0) + b"\x01"
    out += struct.pack("<7H", len(CATEGORIES), 0, 0, 0, 0, 0, 0)
    out += struct.pack("<11I", cat_offset, end, 0, 0, 0, 0, name_offset, end, 0, 0, 0)
    return out + cats + names


def sound_bank(cues):
    """XSB: header, bank name, wave bank names, simple cues (flags, sound offset), sounds
    (simple: flags, category, volume, pitch, priority, length, track, wave bank), cue names.
    cues: list of (name, wave bank index, track index, category)."""
    header_size = 4 + 2 * 3 + 4 * 2 + 1 + 2 * 4 + 1 + 2 * 3 + 4 * 10
    bank_names = name64("BGM") + name64("SFX")
    names_offset = header_size + 64
    cue_offset = names_offset + len(bank_names)
    sound_offset = cue_offset + 5 * len(cues)
    cue_table = b""
    sounds = b""
    for i, (_, bank, track, category) in enumerate(cues):
        cue_table += struct.pack("<BI", 0, sound_offset + 12 * i)
        sounds += struct.pack("<BHBhBHHB", 0, category, VOLUME, 0, 0, 12, track, bank)
    cue_names = b"".join(c[0].encode("ascii") + b"\0" for c in cues)
    cue_names_offset = sound_offset + len(sounds)
    out = b"SDBK" + struct.pack("<HHH", 46, 43, 0) + struct.pack("<II", 0, 0) + b"\x01"
    out += struct.pack("<HHHH", len(cues), 0, 0, 0)
    out += struct.pack("<BHHH", 2, len(cues), len(cue_names), 0)
    out += struct.pack("<10I", cue_offset, 0, cue_names_offset, 0, 0, 0, names_offset, 0, 0, 0)
    out += name64("Sound")
    return out + bank_names + cue_table + sounds + cue_names


def main():
    # A different pitch per cue: music low and long, effects higher and short.
    bgm = [tone(220 * 2 ** (i * 3 / 12), 2.0, 11025) for i in range(len(MUSIC))]
    sfx = [tone(330 * 2 ** (i / 12), 0.2, 22050) for i in range(len(EFFECTS))]
    cues = [(n, 0, i, MUSIC_CATEGORY) for i, n in enumerate(MUSIC)]
    cues += [(n, 1, i, DEFAULT) for i, n in enumerate(EFFECTS)]
    files = {"Music_Archive.xgs": global_settings(), "Sound.xsb": sound_bank(cues),
             "BGM.xwb": wave_bank("BGM", bgm, 11025), "SFX.xwb": wave_bank("SFX", sfx, 22050)}
    for name, data in files.items():
        with open(os.path.join(HERE, name), "wb") as f:
            f.write(data)


if __name__ == "__main__":
    main()
