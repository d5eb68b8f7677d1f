# Stand-in for the library back end, which can't be had here. It keeps one JSON state file in the
# folder named by SYVODOR_LIBRARY_DATA (default ~/.syvodor-library): the library's identity, its
# sources (real folders), the media files that `sync` found in them, a people catalogue and the
# processing records. Every answer is computed from that state and from the folders themselves.
import contextlib
import copy
import datetime
import hashlib
import json
import os
import secrets
import struct
import time
import uuid

try:
    import fcntl
except ImportError:  # Windows Python: one process at a time is the caller's business there
    fcntl = None

PHOTOS = {".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp", ".heic", ".tif", ".tiff"}
VIDEOS = {".mp4", ".mov", ".m4v", ".avi", ".mkv", ".webm"}
KEPT_UNDO, KEPT_LOG = 20, 500


class RequestError(Exception):
    """A request the library refuses; the reply is {"error": message}."""


def data_dir():
    return os.path.abspath(os.environ.get("SYVODOR_LIBRARY_DATA")
                           or os.path.join(os.path.expanduser("~"), ".syvodor-library"))


@contextlib.contextmanager
def state(write=False):
    """Yields the library state, saved afterwards when write is set. A lock file serialises the
    serving process, CLI commands and the people job, so none overwrites another's change."""
    folder = data_dir()
    os.makedirs(folder, exist_ok=True)
    with open(os.path.join(folder, "library.lock"), "a") as lock:
        if fcntl:
            fcntl.flock(lock, fcntl.LOCK_EX)
        path = os.path.join(folder, "library.json")
        if os.path.exists(path):
            with open(path, encoding="utf-8") as file:
                value = json.load(file)
        else:
            # The identity is made once, with the state, and kept: the app compares it before and
            # after each step to notice a switch to another library.
            value = {"libraryId": secrets.token_hex(32), "sources": [], "log": [],
                     "people": {"persons": {}, "faces": {}, "analyzed": [], "undo": {}},
                     "processing": {"retries": [], "excluded": []}}
            write = True
        yield value
        if write:
            temporary = path + ".tmp"
            with open(temporary, "w", encoding="utf-8") as file:
                json.dump(value, file, indent=1)
            os.replace(temporary, path)


def log(value, stage, message):
    entries = value["log"]
    entries.append({"sequence": (entries[-1]["sequence"] + 1) if entries else 1,
                    "time": datetime.datetime.now(datetime.timezone.utc).isoformat(timespec="seconds"),
                    "stage": stage, "message": message})
    del entries[:-KEPT_LOG]


def find_source(value, source_id):
    for source in value["sources"]:
        if source["id"] == source_id:
            return source
    raise RequestError(f"No library source has the id {source_id}.")


def add_source(folder, name=None):
    """Records a folder as a source; a folder already recorded keeps its id."""
    folder = os.path.abspath(folder)
    if not os.path.isdir(folder):
        raise RequestError(f"{folder} is not a folder.")
    with state(write=True) as value:
        for source in value["sources"]:
            if os.path.normcase(source["path"]) == os.path.normcase(folder):
                return source, False
        source = {"id": str(uuid.uuid4()), "name": name or os.path.basename(folder) or folder, "path": folder,
                  "synced": None, "files": [], "failures": []}
        value["sources"].append(source)
        log(value, "source", f"Added {source['name']} ({folder}).")
        return source, True


def media_files(folder):
    """The photo and video files under folder, hidden files and folders left out."""
    for root, folders, files in os.walk(folder):
        folders[:] = sorted(name for name in folders if not name.startswith("."))
        for name in sorted(files):
            extension = os.path.splitext(name)[1].lower()
            if not name.startswith(".") and (extension in PHOTOS or extension in VIDEOS):
                yield os.path.join(root, name)


def dimensions(path):
    """(width, height) from a PNG, GIF or JPEG header; None for other formats. ValueError when the
    file does not hold the header its name promises."""
    extension = os.path.splitext(path)[1].lower()
    with open(path, "rb") as file:
        head = file.read(24)
        if extension == ".png":
            if head[:8] != b"\x89PNG\r\n\x1a\n" or head[12:16] != b"IHDR":
                raise ValueError("Not a readable PNG image.")
            return struct.unpack(">II", head[16:24])
        if extension == ".gif":
            if head[:6] not in (b"GIF87a", b"GIF89a"):
                raise ValueError("Not a readable GIF image.")
            return struct.unpack("<HH", head[6:10])
        if extension not in (".jpg", ".jpeg"):
            return None
        if head[:2] != b"\xff\xd8":
            raise ValueError("Not a readable JPEG image.")
        file.seek(2)
        # Segments are walked up to the first start-of-frame marker, which holds the size;
        # C4, C8 and CC share its range but are other tables.
        while True:
            marker = file.read(2)
            while len(marker) == 2 and marker[1] == 0xFF:
                marker = marker[1:] + file.read(1)
            if len(marker) < 2 or marker[0] != 0xFF:
                raise ValueError("JPEG image without a frame header.")
            if marker[1] == 0x01 or 0xD0 <= marker[1] <= 0xD8:
                continue
            length = struct.unpack(">H", file.read(2))[0]
            if 0xC0 <= marker[1] <= 0xCF and marker[1] not in (0xC4, 0xC8, 0xCC):
                height, width = struct.unpack(">xHH", file.read(5))
                return width, height
            file.seek(length - 2, os.SEEK_CUR)


def read_file(path, info):
    digest = hashlib.sha256()
    with open(path, "rb") as file:
        for chunk in iter(lambda: file.read(1 << 20), b""):
            digest.update(chunk)
    extension = os.path.splitext(path)[1].lower()
    record = {"path": path, "name": os.path.basename(path), "size": info.st_size, "modifiedNs": info.st_mtime_ns,
              "hash": digest.hexdigest(), "mediaType": "Video" if extension in VIDEOS else "Photo"}
    size = dimensions(path) if extension in PHOTOS else None
    if size:
        record["width"], record["height"] = size
    return record


def sync(source_id, report=lambda line: None):
    """Reads every media file of a source: size, time, content hash and, for PNG, GIF and JPEG, the
    pixel size. Files that can't be read become the source's failures."""
    with state() as value:
        folder = find_source(value, source_id)["path"]
    if not os.path.isdir(folder):
        raise RequestError(f"The source folder {folder} is missing.")
    files, failures = [], []
    for index, path in enumerate(media_files(folder), 1):
        try:
            info = os.stat(path)
        except OSError:
            continue  # gone since the folder was listed
        try:
            files.append(read_file(path, info))
        except (OSError, ValueError, struct.error) as error:
            failures.append({"id": str(uuid.uuid5(uuid.NAMESPACE_URL, path)), "path": path,
                             "size": info.st_size, "modifiedNs": info.st_mtime_ns,
                             "reason": str(error) or type(error).__name__})
        if index % 100 == 0:
            report(f"Read {index} files…")
    with state(write=True) as value:
        source = find_source(value, source_id)
        source.update(files=files, failures=failures,
                      synced=datetime.datetime.now(datetime.timezone.utc).isoformat(timespec="seconds"))
        message = f"Synced {source['name']}: {len(files)} media files, {len(failures)} unreadable."
        log(value, "sync", message)
    report(message)
    return {"sourceId": source_id, "files": len(files), "failures": len(failures)}


def stale(record):
    try:
        info = os.stat(record["path"])
    except OSError:
        return True
    return info.st_size != record["size"] or info.st_mtime_ns != record["modifiedNs"]


def media_items(value, source_id=None):
    """One item per distinct content: files with the same SHA-256 are one item with several paths."""
    items = {}
    for source in value["sources"]:
        if source_id and source["id"] != source_id:
            continue
        for record in source["files"]:
            item = items.get(record["hash"])
            if item:
                item["paths"].append(record["path"])
                item["occurrences"] += 1
                continue
            modified = datetime.datetime.fromtimestamp(record["modifiedNs"] / 1e9)
            items[record["hash"]] = {
                "key": record["hash"], "hash": record["hash"], "name": record["name"], "path": record["path"],
                "paths": [record["path"]], "source": source["id"], "occurrences": 1,
                # No capture date is read from the files, so the file time stands in and says so.
                "captured": modified.isoformat(timespec="seconds"), "dateSource": "FileMtime",
                "mediaType": record["mediaType"], "byteSize": record["size"], "modifiedNs": record["modifiedNs"],
                "isTextScreenshot": None, "description": "", "address": "", "assetId": "",
                "metadata": {"widthPixels": record["width"], "heightPixels": record["height"]}
                if "width" in record else {}}
    return list(items.values())


def overview(value):
    items = media_items(value)
    stale_hashes = {record["hash"] for source in value["sources"] for record in source["files"] if stale(record)}
    photos = sum(item["mediaType"] == "Photo" for item in items)
    return {"libraryId": value["libraryId"], "total": len(items), "photos": photos, "videos": len(items) - photos,
            "pending": len(stale_hashes),
            "sources": [{"id": s["id"], "name": s["name"], "path": s["path"]} for s in value["sources"]]}


def items_page(value, request):
    items = media_items(value, request.get("sourceId"))
    if request.get("hideScreenshots"):
        items = [item for item in items if item["isTextScreenshot"] is not True]
    sort = request.get("sort", "newest")
    if sort in ("newest", "oldest"):
        items.sort(key=lambda item: (item["modifiedNs"], item["name"]), reverse=sort == "newest")
    return page(items, request)


def page(items, request, default_limit=200):
    offset, limit = max(0, int(request.get("offset", 0))), max(1, int(request.get("limit", default_limit)))
    chosen = items[offset:offset + limit]
    return {"items": chosen, "total": len(items), "offset": offset, "nextOffset": offset + len(chosen),
            "hasMore": offset + len(chosen) < len(items)}


# Processing: the stand-in's only work is reading files (sync); it runs no enrichment,
# transcription or location work, so those are never pending.

def failed(value):
    excluded = set(value["processing"]["excluded"])
    return [(source, failure) for source in value["sources"] for failure in source["failures"]
            if source["id"] + ":" + failure["id"] not in excluded]


def processing(value, request):
    action = request.get("action", "status")
    if action == "status":
        return processing_status(value)
    if action == "failed":
        rows = [{"id": f["id"], "sourceId": s["id"], "file": os.path.basename(f["path"]),
                 "relativePath": os.path.relpath(f["path"], s["path"]),
                 "mediaType": "Video" if os.path.splitext(f["path"])[1].lower() in VIDEOS else "Photo",
                 "state": "NeedsAttention", "reason": f["reason"], "assetId": "", "contentHash": "",
                 "thumbnailPath": ""} for s, f in failed(value)]
        return page(rows, request)
    if action == "exclude":
        known = {s["id"] + ":" + f["id"] for s, f in failed(value)}
        excluded = set(value["processing"]["excluded"])
        result = {"excluded": 0, "skipped": 0, "errors": 0}
        for selection in request.get("items", []):
            key = f"{selection.get('sourceId')}:{selection.get('id')}"
            outcome = "excluded" if key in known else "skipped" if key in excluded else "errors"
            result[outcome] += 1
            if outcome == "excluded":
                value["processing"]["excluded"].append(key)
                known.discard(key)
        log(value, "exclude", f"Excluded {result['excluded']}; {result['skipped']} skipped, {result['errors']} unknown.")
        return result
    raise RequestError(f"Unknown processing action {action!r}.")


def source_work(source, excluded):
    started = time.perf_counter()
    on_disk = set(media_files(source["path"])) if os.path.isdir(source["path"]) else set()
    recorded = {record["path"] for record in source["files"] + source["failures"]}
    metadata = (source["synced"] is None or on_disk != recorded
                or any(stale(record) for record in source["files"] + source["failures"]))
    return {"sourceId": source["id"], "metadataPending": metadata, "enrichmentPending": False,
            "transcriptionPending": False, "locationsPending": False, "savedResultsPending": False,
            "hasIssues": any(source["id"] + ":" + f["id"] not in excluded for f in source["failures"]),
            "reusedStatus": False,
            "elapsedMs": (time.perf_counter() - started) * 1000}


def processing_status(value):
    excluded = set(value["processing"]["excluded"])
    work = [source_work(source, excluded) for source in value["sources"]]
    waiting, failures = sum(w["metadataPending"] for w in work), len(failed(value))
    return {
        "running": False,  # work runs only inside the command that asked for it
        "phase": "Waiting for a sync" if waiting else "Up to date",
        "message": f"{len(work)} sources, {len(media_items(value))} items; {waiting} sources need a sync.",
        "errorSummary": f"{failures} files need attention" if failures else "No errors",
        "lastRunLogPath": "",
        "sources": work,
        "operations": [{"number": index, "name": source["name"], "phase": "File metadata",
                        "state": "Pending" if w["metadataPending"] else "Completed",
                        "completed": len(source["files"]), "total": len(source["files"]) + len(source["failures"]),
                        "errorCount": len(source["failures"]), "errorCountIsComplete": True}
                       for index, (source, w) in enumerate(zip(value["sources"], work), 1)],
        "log": value["log"][-200:]}


def retry(request):
    """Reads the named files' sources again; what it did is recorded in the log and retries."""
    selections = request.get("items", [])
    for source_id in sorted({selection.get("sourceId", "") for selection in selections}):
        sync(source_id)
    with state(write=True) as value:
        value["processing"]["retries"].append({
            "time": datetime.datetime.now(datetime.timezone.utc).isoformat(timespec="seconds"),
            "items": selections, "includeUnconfirmed": bool(request.get("includeUnconfirmed")),
            "excludeVideos": bool(request.get("excludeVideos"))})
        log(value, "retry", f"Retried {len(selections)} files.")
        return {"retried": len(selections), "remaining": len(failed(value))}


# People: faces come only from the people job, whose stand-in engine finds none, so the catalogue
# stays empty unless its state file says otherwise; the actions work on whatever it holds.

def people(value, request):
    catalogue, action = value["people"], request.get("action")
    faces, persons = catalogue["faces"], catalogue["persons"]
    if action == "overview":
        return people_overview(catalogue, int(request.get("groupOffset", 0)))
    if action == "faces":
        rows = [dict(face, id=face_id, personName=persons.get(face.get("personId", ""), {}).get("name", ""))
                for face_id, face in faces.items()
                if (bool(face.get("excluded")) == bool(request.get("excluded")))
                and (not request.get("personId") or face.get("personId") == request["personId"])
                # A group holds the faces not yet named, as the overview counts them.
                and (not request.get("groupId") or face.get("groupId") == request["groupId"] and not face.get("personId"))]
        return page(rows, request)
    if action == "context":
        face = faces.get(request.get("faceId", ""))
        if face is None:
            raise RequestError("That face is no longer in the library. Refresh People.")
        return {"faceId": request["faceId"], "assetKey": face.get("assetKey", ""),
                "imagePath": face.get("imagePath", ""), "cropPath": face.get("cropPath", ""),
                "width": face.get("width", 0), "height": face.get("height", 0), "box": face.get("box", []),
                "detectionBox": face.get("detectionBox", face.get("box", [])), "name": face.get("name", ""),
                "mediaType": face.get("mediaType", ""), "timestampMs": face.get("timestampMs"), "notice": ""}
    if action == "undo":
        snapshot = catalogue["undo"].pop(request.get("undoId", ""), None)
        if snapshot is None:
            raise RequestError("That change can no longer be undone.")
        catalogue.update(snapshot)
        log(value, "people", "Change undone.")
        return {"message": "Change undone."}
    if (action == "rename" or action == "assign" and request.get("personId")) and request.get("personId") not in persons:
        raise RequestError("That person is no longer in the library. Refresh People.")
    if action not in ("assign", "rename", "exclude", "restore", "unassign"):
        raise RequestError(f"Unknown people action {action!r}.")
    # Each change keeps the catalogue as it was before, under a new undo id.
    undo_id = uuid.uuid4().hex
    before = copy.deepcopy({key: catalogue[key] for key in ("persons", "faces", "analyzed")})
    if action == "rename":
        persons[request["personId"]]["name"] = request.get("name", "").strip()
        message = f"Renamed to {persons[request['personId']]['name']}."
    else:
        chosen = [faces[i] for i in request.get("faceIds", []) if i in faces]
        skipped = len(request.get("faceIds", [])) - len(chosen)
        if action == "assign" and chosen:
            person_id = request.get("personId") or next(
                (key for key, p in persons.items() if p["name"].lower() == request.get("name", "").lower()), None)
            if person_id is None:
                person_id = uuid.uuid4().hex
                persons[person_id] = {"name": request.get("name", "").strip()}
        for face in chosen:
            if action == "assign":
                face["personId"] = person_id
            elif action == "unassign":
                face["personId"] = ""
            else:
                face["excluded"] = action == "exclude"
        message = f"{action.capitalize()}: {len(chosen)} faces changed" + (
            f", {skipped} not in the library." if skipped else ".")
    catalogue["undo"][undo_id] = before
    for old in list(catalogue["undo"])[:-KEPT_UNDO]:
        del catalogue["undo"][old]
    log(value, "people", message)
    return {"undoId": undo_id, "message": message}


def people_overview(catalogue, group_offset):
    faces = [face for face in catalogue["faces"].values() if not face.get("excluded")]
    people = [{"id": person_id, "name": person["name"],
               "faceCount": sum(face.get("personId") == person_id for face in faces),
               "mediaCount": len({face.get("assetKey") for face in faces if face.get("personId") == person_id}),
               "cropPath": next((face.get("cropPath", "") for face in faces if face.get("personId") == person_id), "")}
              for person_id, person in catalogue["persons"].items()]
    groups = {}
    for face in faces:
        if not face.get("personId"):
            group = groups.setdefault(face.get("groupId", ""), {"id": face.get("groupId", ""), "title": "",
                                                                "faceCount": 0, "cropPath": face.get("cropPath", ""),
                                                                "suggestedName": ""})
            group["faceCount"] += 1
    ordered = list(groups.values())[group_offset:group_offset + 50]
    return {"people": people, "groups": ordered,
            "reviewCount": sum(not face.get("personId") for face in faces),
            "excludedCount": len(catalogue["faces"]) - len(faces), "analyzedCount": len(catalogue["analyzed"]),
            "groupOffset": group_offset, "nextGroupOffset": group_offset + len(ordered),
            "hasMoreGroups": group_offset + len(ordered) < len(groups),
            "engineReady": True, "engineMessage": "Stand-in library: its face engine finds no faces."}


def answer(request):
    """One request of the serving process: a JSON object with "command"."""
    if not isinstance(request, dict):
        raise RequestError("A request is a JSON object with a command.")
    command = request.get("command")
    if command == "processing" and request.get("action") == "retry":
        return retry(request)
    mutating = command in ("people", "processing") and request.get("action") not in (
        "overview", "faces", "context", "status", "failed")
    with state(write=mutating) as value:
        if command == "identity":
            return {"libraryId": value["libraryId"]}
        if command == "overview":
            return overview(value)
        if command == "items":
            return items_page(value, request)
        if command == "people":
            return people(value, request)
        if command == "processing":
            return processing(value, request)
    raise RequestError(f"Unknown command {command!r}.")
