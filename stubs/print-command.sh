#!/bin/sh
# The stand-in printer's print command: it writes the job's IPP attributes, which ippeveprinter
# hands it as IPP_* variables, to the job's output file in the spool directory.
env | grep '^IPP_' | sort
