"""Prepares part families of a catalog for the pressure-part export (part 007,
CatalogExportToCivil3D.cs), run by the program's Python.exe:

  buildPartFamilyDWG2.py -m -o <out> -p <parts folder> -n <templates> -f <id,id,...>
      for each family id: <out>/<id>.ACItem (the family's part file, found as <id>.ACItem below
      the parts folder), <out>/<id>.dwg and <out>/<id>.png
  buildPartFamilyDWG2.py -o <out> -p <parts folder> -j <file.ACItem> -n <templates>
      writes the given family's part file into <out> under its own name

Drawing and image take a CAD engine this machine lacks: they are written as blank stand-in
files, and the drawing templates (-n) are not used. Exit 0, or 1 when a family is missing or
its file is not a part family.
"""
import argparse
import json
import os
import struct
import sys
import zlib


def find_family(parts, fid):
    for folder, _, files in os.walk(parts):
        for name in files:
            if name.lower() == (fid + ".ACItem").lower():
                return os.path.join(folder, name)
    return None


def read_family(path):
    """The family file as the program writes it (JSONPartFamily.FamilyDataToOutput): the
    catalog entries on top, the family's data under EmbeddedData; missing entries are filled
    from that data."""
    with open(path, encoding="utf-8-sig") as f:
        item = json.load(f)
    data = item.get("EmbeddedData")
    if not isinstance(data, dict) or not data.get("PartFamilyId"):
        raise ValueError("%s is not a part family (no EmbeddedData/PartFamilyId)" % path)
    domain = item.get("ContentDomain") or data.get("PartContentDomain")
    item["ContentDomain"] = domain
    item["ContentType"] = item.get("ContentType") or "Parts"
    item["GlobalName"] = item.get("GlobalName") or data.get("PartFamilyGlobalName")
    item["LocalName"] = item.get("LocalName") or data.get("PartFamilyLocalName") or item["GlobalName"]
    item["Uri"] = item.get("Uri") or "/Parts/%s/%s/%s.ACItem" % (domain, data.get("PartFamilyClassName"), data["PartFamilyId"])
    return item


def write_family(item, path):
    with open(path, "w", encoding="utf-8") as f:
        json.dump(item, f, indent=1)


def blank_png():
    def chunk(kind, body):
        return struct.pack(">I", len(body)) + kind + body + struct.pack(">I", zlib.crc32(kind + body) & 0xFFFFFFFF)
    return (b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", 1, 1, 8, 2, 0, 0, 0))
            + chunk(b"IDAT", zlib.compress(b"\x00\xff\xff\xff")) + chunk(b"IEND", b""))


def main(argv):
    ap = argparse.ArgumentParser(prog="buildPartFamilyDWG2.py")
    ap.add_argument("-m", action="store_true", help="make the families' files and drawings")
    ap.add_argument("-o", required=True, help="output folder")
    ap.add_argument("-p", required=True, help="folder holding the .ACItem files")
    ap.add_argument("-n", help="drawing templates folder")
    ap.add_argument("-f", default="", help="comma-separated family ids")
    ap.add_argument("-j", help="one .ACItem file")
    a = ap.parse_args(argv)
    os.makedirs(a.o, exist_ok=True)
    try:
        if a.m:
            for fid in [s.strip() for s in a.f.split(",") if s.strip()]:
                path = find_family(a.p, fid)
                if path is None:
                    print("Part family %s not found in %s" % (fid, a.p), file=sys.stderr)
                    return 1
                write_family(read_family(path), os.path.join(a.o, fid + ".ACItem"))
                open(os.path.join(a.o, fid + ".dwg"), "wb").close()
                with open(os.path.join(a.o, fid + ".png"), "wb") as f:
                    f.write(blank_png())
                print("Prepared " + fid)
        elif a.j:
            write_family(read_family(a.j), os.path.join(a.o, os.path.basename(a.j)))
            print("Prepared " + os.path.basename(a.j))
    except (OSError, ValueError) as e:
        print(e, file=sys.stderr)
        return 1
    return 0


if __name__ == "__main__":
    sys.exit(main(sys.argv[1:]))
