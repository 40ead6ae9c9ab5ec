#!/usr/bin/env python3
# Regenerates the game's placeholder content: flat-colour textures, silent sounds and songs, the
# font, the material tile lists (FloodedData TileSet XML) and the puzzle lists (PuzzleListItem XML).
# Sources go to ContentSource/obj (removed afterwards), Content.mgcb is rewritten, and mgcb builds
# the .xnb files into ../Content. The effects are not built here (Effects/pack_effects.py).
# Usage: python3 gen_content.py [path to mgcb]   (default /tmp/mgcb/mgcb; dotnet-mgcb 3.8.1.303)
import os
import shutil
import struct
import subprocess
import sys
import wave
import zlib

HERE = os.path.dirname(os.path.abspath(__file__))
CONTENT = os.path.normpath(os.path.join(HERE, "..", "Content"))
OBJ = os.path.join(HERE, "obj")
MGCB = sys.argv[1] if len(sys.argv) > 1 else "/tmp/mgcb/mgcb"
TILE = 256  # GameSettings.TileSize; every puzzle uses it as its TileSize too


def png(path, w, h, rects):
    """Writes an RGBA PNG of size w x h; rects is a list of (x, y, w, h, rgba), later ones on top."""
    rows = [bytearray(w * 4) for _ in range(h)]
    for (rx, ry, rw, rh, rgba) in rects:
        run = bytes(rgba) * rw
        for y in range(ry, ry + rh):
            rows[y][rx * 4:(rx + rw) * 4] = run
    raw = b"".join(b"\x00" + bytes(r) for r in rows)

    def chunk(tag, data):
        return struct.pack(">I", len(data)) + tag + data + struct.pack(">I", zlib.crc32(tag + data) & 0xffffffff)
    os.makedirs(os.path.dirname(path), exist_ok=True)
    with open(path, "wb") as f:
        f.write(b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", w, h, 8, 6, 0, 0, 0))
                + chunk(b"IDAT", zlib.compress(raw, 9)) + chunk(b"IEND", b""))


def wav(path, channels, rate, seconds):
    os.makedirs(os.path.dirname(path), exist_ok=True)
    w = wave.open(path, "wb")
    w.setnchannels(channels)
    w.setsampwidth(2)
    w.setframerate(rate)
    w.writeframes(b"\x00\x00" * channels * int(rate * seconds))
    w.close()


# ---------------------------------------------------------------- puzzles
# name, texture size, option, leaderboard id, colour, layers [(layer string, [(texture, w, h)])]
# Animation codes are the AnimationType values (src/Puzzle.cs): rotate 1, float_sinusway 2, scale 3,
# entry 4, follow_bone 5, gaussian_blur 6, distortion 8, jump 9, wiggle 10, rotation 11, origin 12,
# float_out 13, repeatXYRandomStartSpeed 14, rotate_clock 15, float_out_rotate 16, freeFloat 17,
# none_last 18, disappear 19, squirt 20, jumbo 22, water_refraction 23, squat 24.
PUZZLES = [
    ("anim_1_180", (1280, 768), 0, 1, (90, 150, 200), [
        ("anim_1_180_bg;640:384", [("anim_1_180_bg", 1280, 768)]),
        ("anim_1_180_cloud;0:100;14:50", [("anim_1_180_cloud", 512, 128)]),
        ("anim_1_180_sun;1100:140;1:500-3:800", [("anim_1_180_sun", 128, 128)]),
        ("anim_1_180_bird;200:300;9:1100:80000:1-10:2000:300", [("anim_1_180_bird", 64, 32)]),
        ("anim_1_180_flower;300:620;11:200-22:1000:50:1", [("anim_1_180_flower", 64, 128)]),
        ("anim_1_180_balloon;900:600;2:0", [("anim_1_180_balloon", 64, 96)]),
        ("anim_1_180_hand;640:200;15:2-12:4:60", [("anim_1_180_hand", 8, 64)]),
        ("anim_1_180_frog;500:680;20:1", [("anim_1_180_frog", 96, 64)]),
        ("anim_1_180_frog;700:680;24:1", []),
        ("anim;1000:560;18:250;anim_1_180_f1;anim_1_180_f2;anim_1_180_f3",
         [("anim_1_180_f1", 96, 96), ("anim_1_180_f2", 96, 96), ("anim_1_180_f3", 96, 96)]),
        ("border;0:0", []),
    ]),
    ("anim_2_162", (1024, 768), 1, 2, (200, 120, 90), []),
    ("anim_3_150", (1024, 768), 0, 3, (120, 180, 110), []),
    ("anim_15_140", (1024, 768), 0, 4, (150, 110, 190), [
        ("anim_15_140_bg;512:384", [("anim_15_140_bg", 1024, 768)]),
        ("ps_steam;200:600", []),
        ("ps_smoke;500:600", []),
        ("ps_smokebig;800:600", []),
        ("avatar;512:560;4:0:1:2-3:1000", []),
        ("anim_15_140_hat;512:400;5:19", [("anim_15_140_hat", 64, 48)]),
        ("anim_15_140_leaf;200:700;13:0", [("anim_15_140_leaf", 48, 48)]),
        ("anim_15_140_petal;800:700;16:500:100:1500", [("anim_15_140_petal", 32, 32)]),
        ("anim_15_140_drop;0:0;17:64:270:60", [("anim_15_140_drop", 8, 16)]),
        ("anim_15_140_star;150:150;19:2000:1000:3000", [("anim_15_140_star", 64, 64)]),
    ]),
    ("anim_21_120", (1024, 768), 0, 5, (210, 190, 100), [
        ("anim_21_120_bg;512:384", [("anim_21_120_bg", 1024, 768)]),
        ("anim_21_120_glass;300:300;6:4", [("anim_21_120_glass", 256, 256)]),
        ("anim_21_120_water;512:640;23:100:50:1000:330", [("anim_21_120_water", 512, 256)]),
        ("anim_21_120_haze;0:0;8", [("anim_21_120_haze", 512, 256)]),
        ("shaderWater;0:0", []),
    ]),
]
PUZZLES_XTRA = [
    ("xanim_treehearts_120", (1024, 768), 0, 20, (220, 110, 150), []),
]
LAYER_COLOURS = [(250, 220, 80), (240, 240, 240), (60, 60, 60), (200, 80, 80), (80, 200, 120), (120, 120, 230)]

# ---------------------------------------------------------------- atlas tiles
PANEL, BUTTON, ICON, WHITE = (40, 60, 90, 255), (90, 110, 140, 255), (225, 225, 225, 255), (255, 255, 255, 255)
ADDON_PUZZLES = ["wanim_straw_120", "wanim_cone_120", "wanim_barrow_120", "wanim_ice_120", "wanim_tree_120",
                 "wanim_sunset_120", "sanim_spinningsun_120", "sanim_snowdrop_120", "sanim_smile_120",
                 "sanim_pinkflow_120", "sanim_trunk_120", "sanim_purpflow_120", "canim_ball_120", "canim_hut_120",
                 "canim_beach_120", "canim_boat_120", "canim_fireplace_120", "canim_mill_120", "manim_stream_120",
                 "manim_dove_120", "manim_fishinghut_120", "manim_spinflower_120", "manim_bricktree_120",
                 "manim_blaeld_120"]


def icons(names, w, h, colour=ICON):
    return [(n, w, h, colour) for n in names]


MENU_TILES = (
    [("menutile_472xfull_1", 24, 480, PANEL), ("menutile_472xfull_2", 1, 480, PANEL),
     ("menutile_472xfull_clean", 1, 480, PANEL), ("menutile_472xfull", 472, 480, PANEL),
     ("menutile_150x150", 150, 150, PANEL), ("menutile_310x150", 310, 150, PANEL),
     ("menutile_310x310", 310, 310, PANEL), ("menuitem", 150, 150, BUTTON), ("menuitem_long", 310, 150, BUTTON),
     ("menuitem_big", 310, 310, BUTTON), ("menuitem_support", 310, 150, BUTTON), ("MenuCard1", 480, 320, PANEL),
     ("blank", 4, 4, WHITE), ("btn_long", 150, 64, BUTTON), ("btn_continue", 150, 64, BUTTON),
     ("btn_unlock", 100, 40, BUTTON),
     ("menu_sky", 16, 256, (110, 170, 230, 255)), ("menu_clouds", 1024, 128, (255, 255, 255, 200)),
     ("menu_clouds2", 950, 96, (255, 255, 255, 200)), ("menu_clouds3", 1024, 160, (255, 255, 255, 200)),
     ("logo", 480, 240, (240, 200, 60, 255)), ("logo_ch", 600, 240, (240, 200, 60, 255)),
     ("logo_wings", 96, 96, (250, 250, 250, 255)), ("logo_wingsshade", 96, 96, (0, 0, 0, 120)),
     ("puzzleComplete", 512, 128, (240, 200, 60, 255)), ("cardEdge_Corner", 16, 16, PANEL),
     ("cardEdge_Line", 16, 16, PANEL), ("CardLibrary_Mark", 64, 64, (255, 220, 0, 160)),
     ("DragBtn_Img", 48, 96, BUTTON), ("DragMenu_Back", 32, 32, PANEL), ("ImgBox", 87, 87, BUTTON),
     ("ingamemenu_back", 32, 96, PANEL), ("help_puzzle", 256, 192, (120, 160, 200, 255)),
     ("cloud_greenman", 128, 96, (90, 200, 90, 255)), ("cloud_redman", 128, 96, (210, 80, 80, 255)),
     ("cloud_scoreplate", 256, 64, PANEL), ("effect_beam", 32, 256, (255, 255, 200, 160))]
    + icons(["btn_back", "btn_exit", "btn_settings", "btn_signin", "btn_signedin", "maskros_motion", "Locked",
             "Locked_trial", "menuitem_resetmain", "menuitem_highscoremain", "hud_pause",
             "menuitem_battlesword", "ingamebtn_home", "ingamebtn_preview", "ingamebtn_reset", "menuitem_twitter",
             "menuitem_facebook", "menuitem_contact", "menuitem_rate", "menuitem_credits", "menuitem_supportbtn",
             "menuitem_supportbtn_k", "menuitem_infoweb", "menuitem_continue", "menuitem_reset", "menuitem_resume",
             "menuitem_battleman", "menuitem_exit", "menuitem_buy", "menuitem_earnpuzz"], 64, 64)
    + icons(["menuitem_playnow", "menuitem_wait"], 80, 80)
    + icons(["help_hand", "help_scrollwheel", "help_mouseright"], 64, 96)
    + icons(["shape_0_ico", "shape_1_ico", "btn_musicon", "btn_musicoff", "btn_soundon", "btn_soundoff"], 96, 96)
    + icons(["ico_new", "ico_crown", "ico_alert", "ingamebtn_up"], 32, 32)
    + icons(["ico_directionarrow"], 32, 48) + icons(["ico_done"], 48, 48)
    + icons(["shape_0_mini_ico", "shape_1_mini_ico"], 24, 24)
    + [(n + "_ico", 128, 96, c + (255,)) for (n, s, o, i, c, l) in PUZZLES + PUZZLES_XTRA]
    + icons([n + "_ico" for n in ADDON_PUZZLES], 128, 96, (160, 160, 160, 255))
)
BATTLE_TILES = ([("menuitem_long", 310, 75, BUTTON)]
                + icons(["ico_friend", "ico_ranomop", "ico_search", "ico_theirturn", "ico_yourturn", "ico_plus",
                         "menuitem_delete"], 48, 48))


def atlas(asset, tiles):
    """Packs tiles in shelves 2048 wide; writes the atlas PNG and the TileSet XML beside the asset."""
    x = y = shelf = 0
    placed = []
    for (name, w, h, c) in sorted(tiles, key=lambda t: (-t[2], -t[1], t[0])):
        if x + w > 2048:
            x, y, shelf = 0, y + shelf, 0
        placed.append((name, x, y, w, h, c))
        x, shelf = x + w, max(shelf, h)
    width = 2048 if y > 0 else max(p[1] + p[3] for p in placed)
    height = y + shelf
    png(os.path.join(OBJ, asset + ".png"), width, height, [(px, py, pw, ph, c) for (n, px, py, pw, ph, c) in placed])
    lines = ['<?xml version="1.0" encoding="utf-8"?>', "<TileSet>",
             "  <MaterialName>%s</MaterialName>" % os.path.basename(asset), "  <Tiles>"]
    for (n, px, py, pw, ph, c) in sorted(placed):
        lines.append("    <Tile><TileName>%s</TileName><X>%d</X><Y>%d</Y><W>%d</W><H>%d</H></Tile>" % (n, px, py, pw, ph))
    lines += ["  </Tiles>", "</TileSet>", ""]
    with open(os.path.join(CONTENT, asset + ".xml"), "w") as f:
        f.write("\n".join(lines))
    return [asset]


def puzzle_list(file_name, puzzles):
    lines = ['<?xml version="1.0" encoding="utf-8"?>', "<ArrayOfPuzzleListItem>"]
    for (name, (w, h), option, board, colour, layers) in puzzles:
        lines += ["  <PuzzleListItem>", "    <Name>%s</Name>" % name, "    <PrintName>%s</PrintName>" % name,
                  "    <Textures>%s</Textures>" % "|".join(l for (l, t) in layers),
                  "    <TileSize><int>%d</int><int>%d</int></TileSize>" % (TILE, TILE),
                  "    <TextureSize><int>%d</int><int>%d</int></TextureSize>" % (w, h),
                  "    <PuzzleOption>%d</PuzzleOption>" % option,
                  "    <MedalMaxTime><long>1200000000</long><long>2400000000</long><long>4800000000</long></MedalMaxTime>",
                  "    <LeaderboardID>%d</LeaderboardID>" % board, "  </PuzzleListItem>"]
    lines += ["</ArrayOfPuzzleListItem>", ""]
    with open(os.path.join(CONTENT, "Textures", "Puzzles", file_name + ".xml"), "w") as f:
        f.write("\n".join(lines))


def main():
    shutil.rmtree(OBJ, ignore_errors=True)
    os.makedirs(os.path.join(CONTENT, "Textures", "Puzzles"), exist_ok=True)
    os.makedirs(os.path.join(CONTENT, "Textures", "Tiles"), exist_ok=True)
    textures = []

    def flat(asset, w, h, rgba):
        png(os.path.join(OBJ, asset + ".png"), w, h, [(0, 0, w, h, rgba)])
        textures.append(asset)

    flat("Textures/Menu/loading", 96, 96, (230, 230, 230, 255))
    flat("Textures/logo_minetix", 512, 256, (60, 60, 60, 255))
    flat("Textures/messTrial", 600, 300, (40, 60, 90, 255))
    # The refraction's displacement map needs a pattern: a flat one shifts the picture without moving it.
    png(os.path.join(OBJ, "Textures/Effects/waterfall.png"), 64, 64,
        [(x, 0, 8, 64, (96, 160, 128, 255) if x % 16 else (160, 96, 128, 255)) for x in range(0, 64, 8)])
    textures.append("Textures/Effects/waterfall")
    flat("Textures/Puzzles/frame", 32, 1, (70, 50, 30, 255))
    flat("Textures/Puzzles/frame_corner", 32, 32, (70, 50, 30, 255))
    for (name, (w, h), option, board, colour, layers) in PUZZLES + PUZZLES_XTRA:
        assert w % TILE == 0 and h % TILE == 0
        if not layers:
            flat("Textures/Puzzles/" + name, w, h, colour + (255,))
        for i, (layer, texs) in enumerate(layers):
            for (tex, tw, th) in texs:
                rgba = colour + (255,) if tex.endswith("_bg") else LAYER_COLOURS[i % len(LAYER_COLOURS)] + (200,)
                flat("Textures/Puzzles/" + tex, tw, th, rgba)
    textures += atlas("Textures/Tiles/MenuTiles", MENU_TILES)
    textures += atlas("Textures/Tiles/MenuBattle", BATTLE_TILES)
    puzzle_list("PuzzleList", PUZZLES)
    puzzle_list("PuzzleListXtra", PUZZLES_XTRA)

    sounds = ["capture_flag", "krock", "select_no", "select_yes", "menu_cancel", "menu_change_selection", "menu_select"]
    for s in sounds:
        wav(os.path.join(OBJ, "Audio/SFX", s + ".wav"), 1, 22050, 0.05)
    songs = ["aretes", "prelude"]
    for s in songs:
        wav(os.path.join(OBJ, "Audio/Music", s + ".wav"), 2, 44100, 10.0)

    mg = ["# Written by gen_content.py; sources are generated into obj/ by the same script.",
          "/outputDir:../Content", "/intermediateDir:obj/mgcb", "/platform:DesktopGL", "/profile:HiDef",
          "/compress:True", "", "/importer:FontDescriptionImporter", "/processor:FontDescriptionProcessor",
          "/build:Fonts/segoe_condensed30.spritefont", ""]
    mg += ["/importer:TextureImporter", "/processor:TextureProcessor"]
    mg += ["/build:obj/%s.png;%s.png" % (t, t) for t in textures]
    mg += ["", "/importer:WavImporter", "/processor:SoundEffectProcessor"]
    mg += ["/build:obj/Audio/SFX/%s.wav;Audio/SFX/%s.wav" % (s, s) for s in sounds]
    mg += ["", "/processor:SongProcessor", "/processorParam:Quality=Low"]
    mg += ["/build:obj/Audio/Music/%s.wav;Audio/Music/%s.wav" % (s, s) for s in songs] + [""]
    with open(os.path.join(HERE, "Content.mgcb"), "w") as f:
        f.write("\n".join(mg))
    subprocess.check_call([MGCB, "/@:Content.mgcb", "/rebuild"], cwd=HERE)
    shutil.rmtree(OBJ, ignore_errors=True)


if __name__ == "__main__":
    main()
