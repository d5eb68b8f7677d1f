# Stand-in for the library back end, which can't be had here: the face scan the app runs as
# `python -m cli.syvodor_cli.people_job --expected-library-id ID --limit N --threads N
# [--source-id ID] [--include-videos]`. It picks the media not yet analysed, checks each one's file
# is still there, and has no face engine, so it finds no faces. Progress goes to stdout as one JSON
# object a line (stage, message, error, completed, selected, faces, done, cancelled); a line
# "cancel" on stdin stops it after the current item.
import argparse
import json
import os
import sys
import threading

from . import library


def report(stage, message, **values):
    print(json.dumps({"stage": stage, "message": message, **values}), flush=True)


def main(argv=None):
    parser = argparse.ArgumentParser(prog="people_job")
    parser.add_argument("--expected-library-id", required=True)
    parser.add_argument("--limit", type=int, default=200)
    parser.add_argument("--threads", type=int, default=8)  # one item at a time is all this needs
    parser.add_argument("--source-id", default="")
    parser.add_argument("--include-videos", action="store_true")
    args = parser.parse_args(argv)
    cancel = threading.Event()

    def listen():
        for line in sys.stdin:
            if line.strip() == "cancel":
                cancel.set()
                return
    threading.Thread(target=listen, daemon=True).start()

    with library.state() as value:
        if value["libraryId"] != args.expected_library_id:
            report("error", "The library changed since it was opened. Refresh, then find faces again.",
                   error="library-mismatch")
            return 2
        analyzed = set(value["people"]["analyzed"])
        chosen = [item for item in library.media_items(value, args.source_id or None)
                  if item["key"] not in analyzed and (args.include_videos or item["mediaType"] == "Photo")]
    chosen = chosen[:max(0, args.limit)]
    report("selecting", f"{len(chosen)} items to analyze.", selected=len(chosen))
    done = []
    for item in chosen:
        if cancel.is_set():
            break
        # The stand-in's engine only checks that one of the item's files is still readable.
        if any(os.path.isfile(path) for path in item["paths"]):
            done.append(item["key"])
        report("analyzing", f"Analyzed {item['name']}.", completed=len(done), selected=len(chosen), faces=0)
    with library.state(write=True) as value:
        value["people"]["analyzed"] = sorted(set(value["people"]["analyzed"]) | set(done))
        library.log(value, "people", f"Face scan: {len(done)} of {len(chosen)} items analyzed, no faces found.")
    if cancel.is_set():
        report("cancelled", f"Scan stopped after {len(done)} of {len(chosen)} items.", completed=len(done),
               selected=len(chosen), faces=0, cancelled=True)
    else:
        report("done", f"Analyzed {len(done)} of {len(chosen)} items; no faces found.", completed=len(done),
               selected=len(chosen), faces=0, done=True)
    return 0


if __name__ == "__main__":
    sys.exit(main())
