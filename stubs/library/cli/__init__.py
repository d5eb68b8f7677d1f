# Stand-in for the library back end, which can't be had here: the `cli` package that the app's
# LibraryBridge runs as `python -m cli.syvodor_cli ...`. See syvodor_cli/library.py.
