#!/usr/bin/env python3
"""Writes StreamingAssets/bones.bin and StreamingAssets/anim_meta.bin (formats: BakedBoneData.cs,
AnimMeta.cs) for the clips SoccerPlayer plays, with plain poses: a standing skeleton, a stride for
run loops, the kicking foot forward at the strike frame, and the keeper's hands and arms where the
catches and dives need them. Run: python3 tools/make_anim_bins.py"""
import math, os, struct

FPS = 30.0
# BakedBoneData.BONES as HumanBodyBones ints.
BONES = [0, 7, 8, 54, 9, 10, 11, 13, 15, 17, 12, 14, 16, 18, 1, 3, 5, 19, 2, 4, 6, 20]
# Standing pose in model root space (x right, y up, z forward), same order as BONES.
POSE = [(0, .95, 0), (0, 1.05, 0), (0, 1.2, 0), (0, 1.35, 0), (0, 1.5, 0), (0, 1.62, 0),
        (-.05, 1.45, 0), (-.18, 1.45, 0), (-.2, 1.18, 0), (-.22, .92, .02),
        (.05, 1.45, 0), (.18, 1.45, 0), (.2, 1.18, 0), (.22, .92, .02),
        (-.1, .92, 0), (-.1, .5, 0), (-.1, .08, 0), (-.1, .02, .12),
        (.1, .92, 0), (.1, .5, 0), (.1, .08, 0), (.1, .02, .12)]
HEAD, L_UPPER, L_LOWER, L_HAND, R_UPPER, R_LOWER, R_HAND, L_FOOT, R_FOOT = 5, 7, 8, 9, 11, 12, 13, 16, 20

IDLE, RUN, KICK, PASS, CROSS, HEADER, TACKLE, DIVE, CONTROL, FALL, STANDUP, WOBBLE, ACTIVATION, GK, \
    GK_DEFENSE, GK_CATCH = 1, 2, 4, 8, 16, 32, 64, 128, 256, 512, 1024, 2048, 4096, 8192, 32768, 65536


def hands(y, z, x=.15):
    return {L_HAND: (-x, y, z), R_HAND: (x, y, z)}


def dive(side, upper, lower, hand):
    """Both arms alike, stretched to the side of the dive (side -1 = the keeper's left)."""
    return {b: (side * x, y, z) for bones, (x, y, z) in (((L_UPPER, R_UPPER), upper),
            ((L_LOWER, R_LOWER), lower), ((L_HAND, R_HAND), hand)) for b in bones}


LOW_DIVE = ((.6, 1.0, .2), (1.1, .75, .2), (1.8, .35, .25))
HIGH_DIVE = ((.6, 1.3, .2), (1.1, 1.55, .2), (1.8, 2.0, .25))

# name, loop, length (s), AnimClass bits, BestStrike frame, held pose {bone: pos}, frame it is reached
CLIPS = [
    ('idle', 1, 1.0, IDLE, None, None, 0), ('run', 1, .6, RUN, None, None, 0),
    ('run_ball', 1, .6, RUN, None, None, 0), ('ball_control', 0, .3, CONTROL, None, None, 0),
    ('pass', 0, .5, KICK | PASS, 6, None, 0), ('cross', 0, .6, KICK | CROSS, 7, None, 0),
    ('shoot', 0, .6, KICK, 8, None, 0), ('shoot_fury', 0, .8, KICK, 12, None, 0),
    ('volley', 0, .6, KICK, 8, None, 0), ('header', 0, .6, HEADER, 8, {HEAD: (0, 1.55, .3)}, 8),
    ('tackle', 0, .6, TACKLE, 8, None, 0), ('slide_tackle', 0, .8, TACKLE, 9, None, 0),
    ('dodge', 0, .4, 0, None, None, 0), ('throwin_idle', 1, 1.0, 0, None, hands(2.1, .1, .1), 0),
    ('throwin', 0, .5, PASS, 6, hands(2.1, .1, .1), 0), ('goalkick', 0, .6, KICK, 8, None, 0),
    ('wobble', 0, .8, WOBBLE, None, None, 0), ('wobble_stomach', 0, .8, WOBBLE, None, None, 0),
    ('wobble_waist', 0, .8, WOBBLE, None, None, 0), ('fall_backward', 0, .8, FALL, None, None, 0),
    ('fall_forward', 0, .8, FALL, None, None, 0), ('standup_back', 0, .8, STANDUP, None, None, 0),
    ('standup_stomach', 0, .8, STANDUP, None, None, 0), ('ejected', 0, 1.2, FALL, None, None, 0),
    ('activation_fury', 0, 1.5, ACTIVATION, None, None, 0), ('super_shot', 0, 1.0, KICK, 15, None, 0),
    ('gk_idle', 1, 1.0, GK | IDLE, None, hands(1.0, .3, .3), 0), ('gk_run', 1, .6, GK | RUN, None, None, 0),
    ('gk_idle_ball', 1, 1.0, GK | IDLE, None, hands(1.2, .35, .12), 0),
    ('gk_throw', 0, .7, GK | PASS, 10, None, 0), ('gk_punt', 0, .8, GK | KICK, 12, None, 0),
    ('gk_forward_catch', 0, .6, GK | GK_DEFENSE | GK_CATCH, None, hands(.6, .5), 0),
    ('gk_belly_catch', 0, .6, GK | GK_DEFENSE | GK_CATCH, None, hands(1.0, .4), 0),
    ('gk_dive_left', 0, .9, GK | DIVE | GK_DEFENSE | GK_CATCH, None, dive(-1, *LOW_DIVE), 5),
    ('gk_dive_right', 0, .9, GK | DIVE | GK_DEFENSE | GK_CATCH, None, dive(1, *LOW_DIVE), 5),
    ('gk_dive_high_left', 0, .9, GK | DIVE | GK_DEFENSE | GK_CATCH, None, dive(-1, *HIGH_DIVE), 5),
    ('gk_dive_high_right', 0, .9, GK | DIVE | GK_DEFENSE | GK_CATCH, None, dive(1, *HIGH_DIVE), 5),
    ('editor', 1, 1.0, IDLE, None, None, 0),
]


def pose(name, loop, f, frames, strike, held, reach_at):
    p = [list(b) for b in POSE]
    if loop and 'run' in name:
        s = math.sin(2 * math.pi * f / (frames - 1))
        for foot, k in ((L_FOOT, 1), (R_FOOT, -1)):
            p[foot] = [p[foot][0], .08 + .2 * max(0.0, k * s), .25 * k * s]
            p[foot + 1] = [p[foot][0], p[foot][1] - .06, p[foot][2] + .12]
    if strike is not None and name not in ('header', 'throwin', 'gk_throw'):
        k = max(0.0, 1 - abs(f - strike) / strike)  # right foot swings forward, furthest at the strike
        p[R_FOOT] = [.1, .08 + k * (.8 if name == 'volley' else .1), k * .5]
        p[R_FOOT + 1] = [.1, p[R_FOOT][1] - .06, p[R_FOOT][2] + .12]
    if held:
        t = 1.0 if reach_at == 0 else min(1.0, f / reach_at)
        for bone, target in held.items():
            p[bone] = [a + (b - a) * t for a, b in zip(p[bone], target)]
    return p


def s(text):
    b = text.encode('utf-8')
    return struct.pack('<i', len(b)) + b


def main():
    bones = b'BONE' + struct.pack('<iii', 1, len(BONES), len(CLIPS)) + struct.pack('<%di' % len(BONES), *BONES)
    meta = b'AMDA' + struct.pack('<ii', 3, len(CLIPS))
    for name, loop, length, cls, strike, held, reach_at in CLIPS:
        frames = int(round(length * FPS)) + 1
        bones += s(name) + struct.pack('<fifB', FPS, frames, 1.0, loop)
        for f in range(frames):
            for x, y, z in pose(name, loop, f, frames, strike, held, reach_at):
                bones += struct.pack('<7f', x, y, z, 0, 0, 0, 1)
        tags = [] if strike is None else [('BestStrike', strike)]
        meta += s(name) + struct.pack('<f?ii', 1.0, loop, frames, cls) + struct.pack('<ii', 0, len(tags))
        for tag, frame in tags:
            meta += s(tag) + struct.pack('<i?', frame, False)
        meta += struct.pack('<??', False, False)  # no root motion, no ball bone
    out = os.path.join(os.path.dirname(os.path.abspath(__file__)), '..', 'StreamingAssets')
    os.makedirs(out, exist_ok=True)
    open(os.path.join(out, 'bones.bin'), 'wb').write(bones)
    open(os.path.join(out, 'anim_meta.bin'), 'wb').write(meta)


main()
