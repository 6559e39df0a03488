# Stand-in for the launcher.py that the 3D program's add-on writes beside the .exe: it only
# appends whether the interpreter ran isolated and the link it was handed to handoff.txt.
import sys

with open("handoff.txt", "a") as log:
    log.write("%d %s\n" % (sys.flags.isolated, sys.argv[1]))
