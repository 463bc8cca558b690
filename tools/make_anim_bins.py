#!/usr/bin/env python3
"""Writes StreamingAssets/bones.bin and StreamingAssets/anim_meta.bin (formats: BakedBoneData.cs,
AnimMeta.cs) for the clips the game plays, with simple poses: a standing skeleton, a stride for
run loops, keeper hands held out for catches and dives."""
import math, os, struct, sys

FPS = 30.0
# BakedBoneData.BONES as HumanBodyBones ints.
BONES = [0, 7, 8, 54, 9, 10, 11, 13, 15, 17, 12, 14, 16, 18, 1, 3, 5, 19, 2, 4, 6, 20]
# Standing pose, model root space (x right, y up, z forward), same order as BONES.
POSE = [(0, .95, 0), (0, 1.05, 0), (0, 1.2, 0), (0, 1.35, 0), (0, 1.5, 0), (0, 1.62, 0),
        (-.05, 1.45, 0), (-.18, 1.45, 0), (-.2, 1.18, 0), (-.22, .92, .02),
        (.05, 1.45, 0), (.18, 1.45, 0), (.2, 1.18, 0), (.22, .92, .02),
        (-.1, .92, 0), (-.1, .5, 0), (-.1, .08, 0), (-.1, .02, .12),
        (.1, .92, 0), (.1, .5, 0), (.1, .08, 0), (.1, .02, .12)]
L_HAND, R_HAND, L_FOOT, R_FOOT = 9, 13, 16, 20

# AnimMeta.AnimClass bits
CLASS = {'Idle': 1, 'Run': 2, 'Kick': 4, 'Pass': 8, 'Cross': 16, 'Header': 32, 'Tackle': 64,
         'Dive': 128, 'Control': 256, 'Fall': 512, 'StandUp': 1024, 'Wobble': 2048,
         'Activation': 4096, 'GK': 8192, 'BoneBall': 16384, 'GkDefense': 32768,
         'GkCatch': 65536, 'GkStatic': 131072}


def read_clips(path):
    """Clip table, one a line: name frames loop(0/1) classes(a|b) [tag=frame ...]."""
    clips = []
    for line in open(path):
        line = line.split('#')[0].split()
        if not line:
            continue
        name, frames, loop, classes = line[0], int(line[1]), line[2] == '1', line[3]
        cls = 0 if classes == '-' else sum(CLASS[c] for c in classes.split('|'))
        tags = [(t.split('=')[0], int(t.split('=')[1])) for t in line[4:]]
        clips.append((name, frames, loop, cls, tags))
    return clips


def hands_for(name):
    """Where a keeper clip holds its hands (model space), or None."""
    n = name.lower()
    if 'catch' in n or 'gk_idle_ball' in n or 'clear_hand' in n:
        return (-.12, 1.0, .35), (.12, 1.0, .35)
    if 'dive' in n:
        side = -1 if 'left' in n else 1
        y = .4 if 'low' in n else (1.9 if 'high' in n else 1.1)
        return (side * 1.3, y, .2), (side * 1.5, y, .2)
    return None


def pose(name, loop, f, frames):
    p = [list(b) for b in POSE]
    t = f / max(1, frames - 1)
    n = name.lower()
    if loop and ('run' in n or 'dribble' in n or 'walk' in n or 'move' in n):
        s = math.sin(2 * math.pi * t)
        for foot, k in ((L_FOOT, 1), (R_FOOT, -1)):
            p[foot][1] = .08 + .2 * max(0.0, k * s)
            p[foot][2] = .25 * k * s
            p[foot + 1][1], p[foot + 1][2] = p[foot][1] - .06, p[foot][2] + .12
    hands = hands_for(name)
    if hands:
        reach = min(1.0, t * 3)  # hands reach the pose in the first third of the clip
        for bone, target in ((L_HAND, hands[0]), (R_HAND, hands[1])):
            p[bone] = [a + (b - a) * reach for a, b in zip(p[bone], target)]
    return p


def s(str_):
    b = str_.encode('utf-8')
    return struct.pack('<i', len(b)) + b


def write(clips, out):
    bones = b'BONE' + struct.pack('<iii', 1, len(BONES), len(clips)) + struct.pack('<%di' % len(BONES), *BONES)
    meta = b'AMDA' + struct.pack('<ii', 3, len(clips))
    for name, frames, loop, cls, tags in clips:
        bones += s(name) + struct.pack('<fifB', FPS, frames, 1.0, loop)
        for f in range(frames):
            for x, y, z in pose(name, loop, f, frames):
                bones += struct.pack('<7f', x, y, z, 0, 0, 0, 1)
        meta += s(name) + struct.pack('<f?ii', 1.0, loop, frames, cls)
        meta += struct.pack('<i', 0) + struct.pack('<i', len(tags))
        for tag, frame in tags:
            meta += s(tag) + struct.pack('<i?', frame, False)
        meta += struct.pack('<??', False, False)
    os.makedirs(out, exist_ok=True)
    open(os.path.join(out, 'bones.bin'), 'wb').write(bones)
    open(os.path.join(out, 'anim_meta.bin'), 'wb').write(meta)


if __name__ == '__main__':
    here = os.path.dirname(os.path.abspath(__file__))
    write(read_clips(os.path.join(here, 'clips.txt')), os.path.join(here, '..', 'StreamingAssets'))
