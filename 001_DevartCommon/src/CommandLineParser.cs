/*
 * Splits a full command line into tokens, marking those written with a --, - or / prefix as
 * commands. Parse scans a working copy char by char and strips quote characters as it goes. It
 * cuts a token at whitespace, the end marker, or an '=' after a command, then restarts on the
 * rest. The first token, the program path, is dropped.
 */
using System;
using System.Collections.Generic;

namespace Devart.Common {
    public static class CommandLineParser {
        /// <summary>
        /// Order matters: -- is tried before -, so --out yields out, not -out.
        /// </summary>
        private static readonly string[] commandPrefixes = new string[] { "--", "-", "/" };

        public static List<CommandLineArgument> Parse(string environmentCommandLine) {
            if (environmentCommandLine == null) {
                throw new ArgumentNullException("environmentCommandLine");
            }
            List<CommandLineArgument> res = new List<CommandLineArgument>();

            // The appended '\0' makes the last token end on a delimiter even when it is inside
            // unclosed quotes.
            environmentCommandLine = environmentCommandLine.TrimEnd() + '\0'; // Delimiter char for EOL

            bool isquote;
            char cc;
            // True when the previous token ended with '=', so the next token is taken as its value
            // even if it starts with a prefix.
            bool isValue = false;
            while (!String.IsNullOrEmpty(environmentCommandLine)) {
                isquote = false;
                bool isQuotedParam = false;


                for (int i = 0; i < environmentCommandLine.Length; i++) {
                    cc = environmentCommandLine[i];
                    if (cc == '\"') {
                        // The opening quote is removed, and i-- re-examines the char that moved
                        // into its place.
                        if (!isquote) {
                            isquote = true;
                            isQuotedParam = true;
                            environmentCommandLine = environmentCommandLine.Remove(i, 1); // remove first "
                            i--;
                            continue;
                        }
                        // Inside quotes, a doubled quote keeps one; with no i-- the loop steps
                        // past the kept quote. Example: "say ""hi""" gives say "hi".
                        if (i + 1 != environmentCommandLine.Length && environmentCommandLine[i + 1] == '\"') {
                            environmentCommandLine = environmentCommandLine.Remove(i, 1); // collapse "" into "
                            continue;
                        }
                        isquote = false;
                        environmentCommandLine = environmentCommandLine.Remove(i, 1); // remove last "
                        i--;
                        continue;
                    }
                    // Inside quotes every char belongs to the token until the end marker.
                    if (isquote && i < environmentCommandLine.Length - 1) {
                        continue;
                    }

                    string arg = environmentCommandLine.Substring(0, i);
                    CommandLineArgument commandLineArgument;

                    // Quoted tokens and values after command= are never treated as commands, so
                    // --level=-1 yields command level and value -1.
                    if (isQuotedParam || (res.Count > 0 && res[res.Count - 1].IsCommand && isValue)) {
                        commandLineArgument = new CommandLineArgument(arg, false);
                    }
                    else {
                        commandLineArgument = GetCommandValue(arg);
                    }
                    bool isSetChar = cc == '=';
                    // '=' ends a command token only; in a plain token, or at position 0, it stays
                    // part of the text.
                    if (isSetChar && (i > 0)) {
                        if (!commandLineArgument.IsCommand) {
                            continue;
                        }
                    }
                    else if (!Char.IsWhiteSpace(cc) && cc != '\0') {
                        continue;
                    }

                    isValue = isSetChar;
                    res.Add(commandLineArgument);
                    // Drop the token and its delimiter, then skip leading whitespace before
                    // scanning again.
                    environmentCommandLine = environmentCommandLine.Remove(0, i + 1);
                    environmentCommandLine = environmentCommandLine.TrimStart();
                    break;
                }
            }
            // Empty or blank input still yields one empty token here, so the result is an empty
            // list rather than an exception.
            res.RemoveAt(0); // first arg is full path to file
            return res;
        }

        private static CommandLineArgument GetCommandValue(string value) {
            bool isCommand = false;
            foreach (string command in commandPrefixes) {
                if (value.StartsWith(command, StringComparison.Ordinal)) {
                    value = value.Remove(0, command.Length);
                    isCommand = true;
                    break;
                }
            }
            return new CommandLineArgument(value, isCommand);
        }
    }
}
