#!/usr/bin/env python3
# Writes the blank placeholder assets beside this script and the stand-in Minecraft install in ../stubs/minecraft.
# Run once; its output is committed. Needs oggenc and lame (apt-get install vorbis-tools lame).
import hashlib, json, os, struct, subprocess, zipfile, zlib

ASSETS = os.path.dirname(os.path.abspath(__file__))
MC = os.path.join(ASSETS, "..", "stubs", "minecraft")

def put(path, data):
    os.makedirs(os.path.dirname(path), exist_ok=True)
    open(path, "wb").write(data if isinstance(data, bytes) else data.encode())
    return data

def png(w, h, rgba=(128, 128, 128, 255)):
    chunk = lambda t, d: struct.pack(">I", len(d)) + t + d + struct.pack(">I", zlib.crc32(t + d))
    rows = (b"\0" + bytes(rgba) * w) * h
    return (b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", w, h, 8, 6, 0, 0, 0))
            + chunk(b"IDAT", zlib.compress(rows, 9)) + chunk(b"IEND", b""))

def cube(sx=1., sy=1., sz=1.):  # 24 vertices (px,py,pz,nx,ny,nz,u,v), 36 indices, centred, unit normals
    V, I = [], []
    for n, up, r in [((1,0,0),(0,1,0),(0,0,1)), ((-1,0,0),(0,1,0),(0,0,-1)), ((0,1,0),(0,0,1),(1,0,0)),
                     ((0,-1,0),(0,0,-1),(1,0,0)), ((0,0,1),(0,1,0),(-1,0,0)), ((0,0,-1),(0,1,0),(1,0,0))]:
        b = len(V)
        for a, c, u, v in ((-1,-1,0,0), (-1,1,0,1), (1,1,1,1), (1,-1,1,0)):
            p = [.5 * (n[k] + a * r[k] + c * up[k]) for k in range(3)]
            V.append((p[0] * sx, p[1] * sy, p[2] * sz, *n, u, v))
        I += [b, b + 1, b + 2, b, b + 2, b + 3]
    return V, I

def mesh(magic, V, I, vfmt="8f", ifmt="i"):
    return magic + struct.pack("<ii", len(V), len(I)) + b"".join(struct.pack("<" + vfmt, *v) for v in V) \
        + struct.pack("<%d%s" % (len(I), ifmt), *I)

def silence(seconds, rate=44100):
    return b"\0\0" * int(seconds * rate)

def ogg(seconds, title):  # mono 44.1 kHz silent Vorbis; the title makes each file's bytes distinct
    return subprocess.run(["oggenc", "-Q", "-r", "-B", "16", "-C", "1", "-R", "44100", "-s", "1", "-t", title,
                           "-o", "-", "-"], input=silence(seconds), capture_output=True, check=True).stdout

def wav(seconds, rate=44100):
    pcm = silence(seconds, rate)
    return b"RIFF" + struct.pack("<I", 36 + len(pcm)) + b"WAVEfmt " + struct.pack("<IHHIIHH", 16, 1, 1, rate, rate * 2, 2, 16) \
        + b"data" + struct.pack("<I", len(pcm)) + pcm

def mp3(seconds):
    return subprocess.run(["lame", "--quiet", "-r", "-s", "44.1", "--bitwidth", "16", "--signed", "--little-endian", "-m", "m",
                           "-b", "64", "-t", "-", "-"], input=silence(seconds), capture_output=True, check=True).stdout

# --- mod folder ---
put(f"{ASSETS}/theme.json", json.dumps({"Main": "#0DD92E", "Light": "#33E659", "Dark": "#057314", "Outline": "#00400D",
                                   "Selection": "#A040FF"}, indent=2) + "\n")
rules = [("menu hover", ["hover.ogg"], None, None), ("menu tick", ["tick.ogg"], None, 0.8),
         ("extraction point number field in", ["number_in_a.ogg", "number_in_b.ogg"], None, None),
         ("vbr enemy sighting", ["enemy_sighting.ogg"], None, None),
         ("vbr explosive mine trigger", ["mine_trigger.ogg"], None, None),
         ("vbr explosive mine blast", ["mine_blast.ogg"], None, None),
         ("vbr explosive mine blast global", ["mine_blast_global.ogg"], None, None),
         ("main menu music", ["menu_music.ogg"], "music", None)]
put(f"{ASSETS}/sound-map.json", json.dumps({"Rules": [dict({"Clip": c, "Files": f}, **({"Category": k} if k else {}),
                                                      **({"Pitch": p} if p else {})) for c, f, k, p in rules]}, indent=2) + "\n")
for name in ["multhit1.ogg"] + [f for _, fs, _, _ in rules for f in fs]:
    put(f"{ASSETS}/sounds/{name}", ogg(0.5 if name == "menu_music.ogg" else 0.25, name))
put(f"{ASSETS}/music/developer_room.mp3", mp3(0.5))
put(f"{ASSETS}/models/fortnite-chest/ambient.wav", wav(0.25))

GREY, NORMAL, MS, BLACK, CLEAR = (128, 128, 128, 255), (128, 128, 255, 255), (0, 0, 0, 128), (0, 0, 0, 255), (0, 0, 0, 0)
textures = {"textures": {"new_logo": GREY, "semiwork_splash": GREY, "manor_painting": GREY, "halloween_petardmoon": GREY,
                         "halloween_moon_approves": GREY, "halloween_moon_disapprove": GREY},
            "models/cashout": {"base": GREY, "normal": NORMAL, "metallic-smoothness": MS, "emission": BLACK},
            "models/fortnite-chest": {"base": GREY, "normal": NORMAL, "metallic-smoothness": MS},
            "models/fortnite-chest/effects": {"smoke-main": GREY, "smoke-secondary": GREY, "flare": GREY, "wisps": GREY},
            "models/manor-clown": {"joker": GREY},
            "models/sledge-hammer": {"base": GREY, "normal": NORMAL, "metallic": BLACK, "smoothness": BLACK},
            "models/wizard-cauldron-box": {"grass": GREY},
            "models/arctic-laptop": {"base": GREY, "normal": NORMAL, "metallic-smoothness": MS, "emission": BLACK, "rgb-mask": BLACK},
            "models/arctic-computer": {"base": GREY, "metallic-smoothness": MS, "emission": BLACK},
            "models/arctic-phone": {"base": GREY},
            "models/iphone-map": {"base": GREY, "normal": NORMAL, "metallic-smoothness": MS}}
for folder, files in textures.items():
    for name, colour in files.items():
        put(f"{ASSETS}/{folder}/{name}.png", png(8, 8, colour))
put(f"{ASSETS}/models/iphone-map/screen-overlay.png", png(512, 1112, CLEAR))  # IPhoneMapScreen: exactly 512x1112
put(f"{ASSETS}/models/iphone-map/screen-font.png", png(512, 264, CLEAR))      # exactly 512x264 (16x6 cells of 32x44)

put(f"{ASSETS}/models/cashout/terminal.mesh", mesh(b"VBR1", *cube(), ifmt="H"))  # 12 + 32V + 2I
for path in ["arctic-laptop/laptop", "arctic-computer/computer", "arctic-phone/phone", "fortnite-chest/chest",
             "manor-clown/head", "manor-clown/collar", "sledge-hammer/hammer", "wizard-cauldron-box/block"]:
    put(f"{ASSETS}/models/{path}.mesh", mesh(b"VBR2", *cube()))  # 12 + 32V + 4I
put(f"{ASSETS}/models/iphone-map/body.mesh", mesh(b"VBR2", *cube(.06, .13, .008)))
put(f"{ASSETS}/models/iphone-map/screen.mesh", mesh(b"VBR2", *cube(.055, .12, .001)))
quad = [(-.5, 0, -.3, 0, 0, 0, 0), (-.5, .4, -.3, 0, 1, 0, 1), (.5, .4, -.3, 1, 1, 1, 1), (.5, 0, -.3, 1, 0, 1, 0)]
for name in ["smoke", "corona", "glow", "sprites"]:  # VFX1 vertex = (px,py,pz,u,v,d0,d1); 12 + 28V + 4I
    put(f"{ASSETS}/models/fortnite-chest/effects/{name}.fxmesh", mesh(b"VFX1", quad, [0, 1, 2, 0, 2, 3], vfmt="7f"))

# --- stand-in .minecraft (XDG_CONFIG_HOME/.minecraft on Linux) ---
entries = {}
for skin in ["copper_golem", "exposed_copper_golem", "weathered_copper_golem", "oxidized_copper_golem"]:
    entries[f"entity/copper_golem/{skin}.png"] = png(64, 64, (180, 110, 70, 255))
    entries[f"entity/copper_golem/{skin}_eyes.png"] = png(64, 64, CLEAR)
entries["entity/enderman/enderman.png"] = png(64, 32, (20, 20, 20, 255))
entries["entity/enderman/enderman_eyes.png"] = png(64, 32, CLEAR)
for i in range(8):
    entries[f"particle/generic_{i}.png"] = png(8, 8, (255, 255, 255, 255))
os.makedirs(f"{MC}/versions/1.21.11", exist_ok=True)
with zipfile.ZipFile(f"{MC}/versions/1.21.11/1.21.11.jar", "w", zipfile.ZIP_DEFLATED) as jar:
    for name, data in entries.items():
        jar.writestr(zipfile.ZipInfo("assets/minecraft/textures/" + name, (2025, 1, 1, 0, 0, 0)), data, zipfile.ZIP_DEFLATED)
put(f"{MC}/versions/1.21.11/1.21.11.json", json.dumps({"id": "1.21.11", "assetIndex": {"id": "1.21"}}, indent=2) + "\n")

events = {"step": [f"step{i}" for i in range(1, 7)], "hurt": [f"regular/hurt{i}" for i in range(1, 5)],
          "death": [f"regular/death{i}" for i in range(1, 4)], "spawn": ["spawn1", "spawn2"],
          "spin": ["spin1", "spin2", "spin3"], "no_item_get": ["item_get1", "item_get2"],
          "no_item_no_get": ["item_no_get1", "item_no_get2"], "item_drop": ["item_drop1", "item_drop2"],
          "item_no_drop": ["item_no_drop1", "item_no_drop2"]}  # 26 clips
objects = {}
def store(identity, data):
    sha = hashlib.sha1(data).hexdigest()
    put(f"{MC}/assets/objects/{sha[:2]}/{sha}", data)
    objects[identity] = {"hash": sha, "size": len(data)}
for event, names in events.items():
    for n in names:  # the lab hears the death voice still playing after 1.05 s
        store(f"minecraft/sounds/mob/coppergolem/{n}.ogg", ogg(1.5 if event == "death" else 0.3, n))
store("minecraft/sounds.json", json.dumps({"entity.copper_golem." + e: {"sounds": ["mob/coppergolem/" + n for n in ns]}
                                           for e, ns in events.items()}, indent=2).encode())
put(f"{MC}/assets/indexes/1.21.json", json.dumps({"objects": objects}, indent=2) + "\n")
