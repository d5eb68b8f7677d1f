# Stand-in for the library back end, which can't be had here. `python -m cli.syvodor_cli` runs
# __main__.py (the commands), `python -m cli.syvodor_cli.people_job` the face scan; library.py
# keeps the state both of them read and write.
