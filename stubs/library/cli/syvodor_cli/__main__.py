# Stand-in for the library back end, which can't be had here: the commands the app runs as
# `python -m cli.syvodor_cli ...`.
#   identity                              {"libraryId": ...}
#   source add FOLDER [--name N] [--json] records a source; --json prints {"sourceId": ...}
#   source list [--json]
#   sync SOURCE_ID [--no-input] [--json]  reads the source's media files into the library
#   serve                                 one JSON request a line on stdin, one JSON reply a line on
#                                         stdout (see library.answer), until stdin closes
import argparse
import json
import sys

from . import library


def main(argv=None):
    parser = argparse.ArgumentParser(prog="syvodor_cli", description="Stand-in for the SyvoDor library back end.")
    commands = parser.add_subparsers(dest="command", required=True)
    commands.add_parser("identity")
    source = commands.add_parser("source").add_subparsers(dest="action", required=True)
    add = source.add_parser("add")
    add.add_argument("folder")
    add.add_argument("--name")
    add.add_argument("--json", action="store_true")
    source.add_parser("list").add_argument("--json", action="store_true")
    sync = commands.add_parser("sync")
    sync.add_argument("source_id")
    # Nothing here ever asks for input; the flag is accepted because the app passes it.
    sync.add_argument("--no-input", action="store_true")
    sync.add_argument("--json", action="store_true")
    commands.add_parser("serve")
    args = parser.parse_args(argv)
    try:
        if args.command == "identity":
            print(json.dumps(library.answer({"command": "identity"})))
        elif args.command == "source" and args.action == "add":
            added, new = library.add_source(args.folder, args.name)
            print(json.dumps({"sourceId": added["id"], "added": new}) if args.json
                  else f"{'Added' if new else 'Already a source'}: {added['name']} ({added['id']})")
        elif args.command == "source":
            with library.state() as value:
                sources = library.overview(value)["sources"]
            print(json.dumps(sources) if args.json
                  else "\n".join(f"{s['id']}  {s['name']}  {s['path']}" for s in sources))
        elif args.command == "sync":
            result = library.sync(args.source_id, lambda line: print(line, flush=True))
            if args.json:
                print(json.dumps(result))
        else:
            serve()
    except library.RequestError as error:
        print(error, file=sys.stderr)
        return 1
    return 0


def serve():
    for line in sys.stdin:
        if not line.strip():
            continue
        try:
            reply = library.answer(json.loads(line))
        except (library.RequestError, OSError, ValueError, KeyError, TypeError) as error:
            reply = {"error": str(error) or type(error).__name__}
        print(json.dumps(reply), flush=True)


if __name__ == "__main__":
    sys.exit(main())
