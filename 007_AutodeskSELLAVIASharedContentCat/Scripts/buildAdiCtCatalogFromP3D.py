"""Imports a parts catalog (.pcat) or a pipe specification (.pspx/.pspc) as a catalog of the
program's format (part 007, CatalogImport.cs), run by AdiCtPythonConsole.exe:

  buildAdiCtCatalogFromP3D.py -o <output folder> -p <name> -d <program folder> <file>

The file is opened with part 006 (PartsRepository.Open / PipePartSpecification.OpenSpecification)
from the program folder; every part family (parts grouped by class and PartFamilyId) becomes
<out>/<name>/Parts/Piping/<class>/<family id>.ACItem, its sizes part records with their ports,
and the families are listed in the catalog index <out>/<name>/Parts/Piping/<name>.ACCat written
with part 009's CatalogIndex. Exit 0, or 1 when the file cannot be opened.
"""
import argparse
import json
import os
import sys

DOMAIN = "Piping"


def plain(value):
    """A value of a part row as JSON: text and numbers as they are, empty cells left out."""
    if value is None or isinstance(value, (str, bool, int, float)):
        return value
    text = str(value)
    return None if text == "" or type(value).__name__ == "DBNull" else text


def row(names, get):
    values = {}
    for name in names:
        v = plain(get(name))
        if v is not None and v != "":
            values[name] = v
    return values


def main(argv):
    ap = argparse.ArgumentParser(prog="buildAdiCtCatalogFromP3D.py")
    ap.add_argument("-o", required=True, help="output folder")
    ap.add_argument("-p", required=True, help="catalog name")
    ap.add_argument("-d", required=True, help="program folder holding the assemblies")
    ap.add_argument("file", help=".pcat, .pspx or .pspc file")
    a = ap.parse_args(argv)

    sys.path.append(a.d)
    import clr
    clr.AddReference("Autodesk.ZenlaTro.PartsRepository")
    clr.AddReference("Autodesk.SELLAVIASharedContent.JSONUtils")
    from Autodesk.ZenlaTro.PartsRepository import PartsRepository
    from Autodesk.ZenlaTro.PartsRepository.Specification import PipePartSpecification
    from Autodesk.SELLAVIASharedContent.JSONUtils.CatalogIndex import CatalogIndex

    try:
        if os.path.splitext(a.file)[1].lower() in (".pspx", ".pspc"):
            rep = PipePartSpecification.OpenSpecification(a.file, False)
        else:
            rep = PartsRepository.Open(a.file)
    except Exception as e:
        print("Cannot open %s: %s" % (a.file, e), file=sys.stderr)
        return 1

    families = {}
    unit = None
    try:
        res = rep.SelectParts(PartsRepository.EngineeringItemsTableName, "")
        part = res.NextPart()
        while part is not None:
            key = (part.PartType, part.PartFamilyID)
            fam = families.setdefault(key, {"name": plain(part[PartsRepository.PartFamilyName]) or part.PartType, "records": []})
            record = row(part.PropertyNames, lambda n: part[n])
            record["PartSizeId"] = part.PartGuid
            record["Ports"] = []
            for port in part.Ports:
                p = row(port.PropertyNames, lambda n: port[n])
                p["PortName"] = port.Name
                if PartsRepository.EndCondition in p:
                    p["PortEndType"] = p[PartsRepository.EndCondition]
                record["Ports"].append(p)
            unit = unit or record.get(PartsRepository.NominalUnit)
            fam["records"].append(record)
            part = res.NextPart()
        res.Dispose()
    finally:
        rep.Close()

    catalog = os.path.join(a.o, a.p)
    index = CatalogIndex()
    index.Name = a.p
    index.ContentDomain = DOMAIN
    index.LengthUnit = unit
    for (cls, fid), fam in families.items():
        entry = index.Add(fid, fam["name"], cls, DOMAIN)
        item = {
            "GlobalName": fam["name"], "LocalName": fam["name"], "Uri": entry.Uri, "ContentDomain": DOMAIN,
            "ContentType": "Parts", "AciSchemaVersion": "1.0",
            "EmbeddedData": {
                "PartContentDomain": DOMAIN, "PartFamilyClassName": cls, "PartFamilyId": fid,
                "PartFamilyGlobalName": fam["name"], "PartFamilyLocalName": fam["name"],
                "PortCount": len(fam["records"][0]["Ports"]), "PartRecords": fam["records"]}}
        path = os.path.join(catalog, *entry.Uri.strip("/").split("/"))
        os.makedirs(os.path.dirname(path), exist_ok=True)
        with open(path, "w", encoding="utf-8") as f:
            json.dump(item, f, indent=1)
        print("Imported %s (%d sizes)" % (fam["name"], len(fam["records"])))
    index.WriteToFile(os.path.join(catalog, "Parts", DOMAIN, index.IndexFileName))
    return 0


if __name__ == "__main__":
    sys.exit(main(sys.argv[1:]))
