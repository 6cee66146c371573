/*
 * Stand-in for the Perforce command line client (p4), which can't be had here. It is no Perforce
 * client and talks to no server: it answers the commands and global flags that
 * 010_DevartReviewAssistant's PerforceConnection sends, in the formats that connection parses,
 * from a small depot kept in a folder.
 *
 * Global flags: -G (output as marshalled Python dictionaries of strings, as `p4 -G` writes them:
 * '{', then 's' + 4-byte little-endian length + bytes for every key and value, then '0'),
 * -ztag (the same dictionaries as "... key value" text), -p server, -u user, -c client,
 * -C charset (accepted; output is always UTF-8), -d directory, -P password (accepted, not used).
 * Commands the connection sends: info, login [-s] (the password on the standard input), clients,
 * changes [-m max] [-l] [-s status] [-u user] [path], describe [-s] change,
 * print [-q] [-o file] path[@change|#rev], files path[@change].
 * Commands to fill the depot: passwd -P password (sets the user's password), and
 * submit -d description, which records the files of the working folder (-d, else the current
 * directory) against the depot head as one change: new files as add, changed as edit, missing as
 * delete (p4 reconcile and p4 submit in one step; moves show as delete and add).
 *
 * The depot of server S lives in $P4STUB_ROOT/S (S with every character other than a letter,
 * digit, '.' or '-' turned into '_'; without P4STUB_ROOT the system temp folder's p4stub). It
 * holds changes/N.txt (user, client, time, files, description), revs/N/... (file contents
 * submitted in change N), clients.txt, passwords/USER and tickets/USER. Depot paths are
 * //depot/<path in the working folder>.
 */
namespace P4StandIn
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;

    internal static class Program
    {
        private static bool marshal;
        private static bool tagged;
        private static string server = "perforce:1666";
        private static string user;
        private static string client;
        private static string directory;
        private static string depot;

        private static int Main(string[] args)
        {
            int i = 0;
            for (; i < args.Length && args[i].StartsWith("-", StringComparison.Ordinal); i++)
            {
                string option = args[i];
                if (option == "-G")
                    marshal = true;
                else if (option == "-ztag")
                    tagged = true;
                else if (option == "-z" && i + 1 < args.Length)
                    tagged = args[++i] == "tag";
                else if ((option == "-p" || option == "-u" || option == "-c" || option == "-C" || option == "-d" || option == "-P") && i + 1 < args.Length)
                {
                    string value = args[++i];
                    if (option == "-p")
                        server = value;
                    else if (option == "-u")
                        user = value;
                    else if (option == "-c")
                        client = value;
                    else if (option == "-d")
                        directory = value;
                }
                else
                    return Fail("Invalid option: " + option + ".");
            }

            if (i >= args.Length)
                return Fail("Usage: p4 [options] command [arg ...]");

            if (string.IsNullOrEmpty(user))
                user = Environment.GetEnvironmentVariable("P4USER") ?? Environment.UserName;

            string root = Environment.GetEnvironmentVariable("P4STUB_ROOT");
            if (string.IsNullOrEmpty(root))
                root = Path.Combine(Path.GetTempPath(), "p4stub");
            depot = Path.Combine(root, new string(server.Select(c => char.IsLetterOrDigit(c) || c == '.' || c == '-' ? c : '_').ToArray()));

            string command = args[i];
            string[] rest = args.Skip(i + 1).ToArray();

            if (command != "info" && command != "login" && NeedsLogin())
                return Fail("Perforce password (P4PASSWD) invalid or unset.");

            switch (command)
            {
                case "info": return Info();
                case "login": return Login(rest);
                case "passwd": return Passwd(rest);
                case "clients": return Clients();
                case "changes": return Changes(rest);
                case "describe": return Describe(rest);
                case "print": return Print(rest);
                case "files": return Files(rest);
                case "submit": return Submit(rest);
                default: return Fail("Unknown command.  Try 'p4 help' for info.");
            }
        }

        // --- commands -------------------------------------------------------------------------

        private static int Info()
        {
            var clientRoot = ReadClients().FirstOrDefault(c => c[0] == client);
            var dictionary = Stat(
                "userName", user,
                "clientName", client ?? "*unknown*",
                "clientCwd", Environment.CurrentDirectory,
                "clientHost", Environment.MachineName,
                "serverAddress", server,
                "serverRoot", depot,
                "serverDate", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss zzz", CultureInfo.InvariantCulture),
                "serverVersion", "P4D/STAND-IN/1.0",
                "serverLicense", "none",
                "caseHandling", "sensitive");
            if (clientRoot != null)
                dictionary.Insert(3, new KeyValuePair<string, string>("clientRoot", clientRoot[2]));
            Write(dictionary);
            return 0;
        }

        private static int Login(string[] args)
        {
            string password = ReadPassword();
            if (args.Contains("-s"))
            {
                if (password == null)
                    return Message("'login' not necessary, no password set for this user.");
                if (File.Exists(TicketFile()))
                    return Message("User " + user + " ticket expires in 12 hours 0 minutes.");
                return Fail("Perforce password (P4PASSWD) invalid or unset.");
            }

            if (password == null)
                return Message("'login' not necessary, no password set for this user.");

            string given = Console.In.ReadLine();
            if (given != password)
                return Fail("Password invalid.");

            Directory.CreateDirectory(Path.GetDirectoryName(TicketFile()));
            File.WriteAllText(TicketFile(), DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));
            return Message("User " + user + " logged in.");
        }

        private static int Passwd(string[] args)
        {
            int index = Array.IndexOf(args, "-P");
            if (index < 0 || index + 1 >= args.Length)
                return Fail("stand-in: passwd needs -P password.");

            string file = Path.Combine(depot, "passwords", user);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, args[index + 1]);
            return Message("Password updated.");
        }

        private static int Clients()
        {
            foreach (string[] entry in ReadClients())
                Write(Stat(
                    "client", entry[0],
                    "Update", "0",
                    "Access", "0",
                    "Owner", entry[1],
                    "Options", "noallwrite noclobber nocompress unlocked nomodtime normdir",
                    "SubmitOptions", "submitunchanged",
                    "LineEnd", "local",
                    "Root", entry[2],
                    "Host", string.Empty,
                    "Description", "Created by " + entry[1] + ".\n"));
            return 0;
        }

        private static int Changes(string[] args)
        {
            int max = int.MaxValue;
            bool longDescription = false;
            string byUser = null;
            string path = null;
            for (int i = 0; i < args.Length; i++)
            {
                string argument = args[i];
                if (argument.Length == 0)
                    continue;
                if (argument == "-m" && i + 1 < args.Length)
                    max = int.Parse(args[++i], CultureInfo.InvariantCulture);
                else if (argument.StartsWith("-m", StringComparison.Ordinal) && argument.Length > 2)
                    max = int.Parse(argument.Substring(2), CultureInfo.InvariantCulture);
                else if (argument == "-l" || argument == "-L")
                    longDescription = true;
                else if (argument == "-s" && i + 1 < args.Length)
                    i++; // all changes here are submitted
                else if (argument.StartsWith("-s ", StringComparison.Ordinal))
                    continue;
                else if (argument == "-u" && i + 1 < args.Length)
                    byUser = args[++i];
                else if (argument.StartsWith("-u ", StringComparison.Ordinal))
                    byUser = argument.Substring(3).Trim('"');
                else if (argument.StartsWith("-", StringComparison.Ordinal))
                    return Fail("stand-in: changes does not take " + argument + ".");
                else
                    path = argument;
            }

            if (path != null && (path.IndexOf('@') >= 0 || path.IndexOf('#') >= 0))
                return Fail("stand-in: changes takes no revision range (" + path + ").");

            string pattern = path == null ? null : Unescape(path);
            IEnumerable<Change> changes = ReadChanges()
                .Where(c => byUser == null || c.User == byUser)
                .Where(c => pattern == null || c.Files.Any(f => Matches(pattern, f.DepotFile)))
                .OrderByDescending(c => c.Number)
                .Take(max);

            foreach (Change change in changes)
            {
                string description = longDescription ? change.Description + "\n" : Truncate(change.Description);
                Write(Stat(
                    "change", change.Number.ToString(CultureInfo.InvariantCulture),
                    "time", change.Time.ToString(CultureInfo.InvariantCulture),
                    "user", change.User,
                    "client", change.Client,
                    "status", "submitted",
                    "changeType", "public",
                    "path", CommonPath(change),
                    "desc", description));
            }

            return 0;
        }

        private static int Describe(string[] args)
        {
            string number = args.LastOrDefault(a => a.Length > 0 && !a.StartsWith("-", StringComparison.Ordinal));
            int changeNumber;
            if (number == null || !int.TryParse(number, NumberStyles.None, CultureInfo.InvariantCulture, out changeNumber))
                return Fail("Invalid changelist number '" + number + "'.");

            Change change = ReadChanges().FirstOrDefault(c => c.Number == changeNumber);
            if (change == null)
                return Fail(number + " - no such changelist.");

            var dictionary = Stat(
                "change", change.Number.ToString(CultureInfo.InvariantCulture),
                "user", change.User,
                "client", change.Client,
                "time", change.Time.ToString(CultureInfo.InvariantCulture),
                "desc", change.Description + "\n",
                "status", "submitted",
                "changeType", "public",
                "path", CommonPath(change));
            for (int i = 0; i < change.Files.Count; i++)
            {
                string index = i.ToString(CultureInfo.InvariantCulture);
                FileRevision file = change.Files[i];
                dictionary.Add(new KeyValuePair<string, string>("depotFile" + index, Escape(file.DepotFile)));
                dictionary.Add(new KeyValuePair<string, string>("action" + index, file.Action));
                dictionary.Add(new KeyValuePair<string, string>("type" + index, "text"));
                dictionary.Add(new KeyValuePair<string, string>("rev" + index, file.Revision.ToString(CultureInfo.InvariantCulture)));
            }

            Write(dictionary);
            return 0;
        }

        private static int Print(string[] args)
        {
            if (marshal)
                return Fail("stand-in: print answers without -G only.");

            string output = null;
            bool quiet = false;
            string spec = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "-o" && i + 1 < args.Length)
                    output = args[++i];
                else if (args[i] == "-q")
                    quiet = true;
                else if (args[i].Length > 0)
                    spec = args[i];
            }

            if (spec == null)
                return Fail("Missing/wrong number of arguments.");

            FileRevision file = Find(spec);
            if (file == null || file.Action.EndsWith("delete", StringComparison.Ordinal))
                return Fail(spec + " - no such file(s).");

            byte[] content = File.ReadAllBytes(ContentFile(file));
            var stdout = Console.OpenStandardOutput();
            if (!quiet)
            {
                byte[] header = Encoding.UTF8.GetBytes(string.Format(CultureInfo.InvariantCulture, "{0}#{1} - {2} change {3} (text)\n", Escape(file.DepotFile), file.Revision, file.Action, file.Change));
                stdout.Write(header, 0, header.Length);
            }

            if (output != null)
                File.WriteAllBytes(output, content);
            else
                stdout.Write(content, 0, content.Length);
            stdout.Flush();
            return 0;
        }

        private static int Files(string[] args)
        {
            string spec = args.LastOrDefault(a => a.Length > 0 && !a.StartsWith("-", StringComparison.Ordinal));
            if (spec == null)
                return Fail("Missing/wrong number of arguments.");

            int atChange;
            string pattern = SplitSpec(spec, out atChange);
            var heads = Heads(atChange).Where(f => Matches(pattern, f.DepotFile)).ToList();
            if (heads.Count == 0)
                return Fail(spec + " - no such file(s).");

            var times = ReadChanges().ToDictionary(c => c.Number, c => c.Time);
            foreach (FileRevision file in heads)
                Write(Stat(
                    "depotFile", Escape(file.DepotFile),
                    "rev", file.Revision.ToString(CultureInfo.InvariantCulture),
                    "change", file.Change.ToString(CultureInfo.InvariantCulture),
                    "action", file.Action,
                    "type", "text",
                    "time", times[file.Change].ToString(CultureInfo.InvariantCulture)));
            return 0;
        }

        private static int Submit(string[] args)
        {
            int index = Array.IndexOf(args, "-d");
            if (index < 0 || index + 1 >= args.Length)
                return Fail("stand-in: submit needs -d description.");

            string workingFolder = Path.GetFullPath(directory ?? Environment.CurrentDirectory);
            var local = Directory.GetFiles(workingFolder, "*", SearchOption.AllDirectories)
                .ToDictionary(f => "//depot/" + f.Substring(workingFolder.Length).TrimStart(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '/'), f => f, StringComparer.Ordinal);

            List<Change> changes = ReadChanges();
            var heads = Heads(int.MaxValue).ToDictionary(f => f.DepotFile, StringComparer.Ordinal);
            var change = new Change
            {
                Number = changes.Count == 0 ? 1 : changes.Max(c => c.Number) + 1,
                User = user,
                Client = client ?? "stand-in",
                Time = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds,
                Description = args[index + 1]
            };

            foreach (var pair in local.OrderBy(p => p.Key, StringComparer.Ordinal))
            {
                FileRevision head;
                heads.TryGetValue(pair.Key, out head);
                string action;
                if (head == null || head.Action.EndsWith("delete", StringComparison.Ordinal))
                    action = "add";
                else if (!File.ReadAllBytes(ContentFile(head)).SequenceEqual(File.ReadAllBytes(pair.Value)))
                    action = "edit";
                else
                    continue;

                var file = new FileRevision { DepotFile = pair.Key, Action = action, Revision = head == null ? 1 : head.Revision + 1, Change = change.Number };
                change.Files.Add(file);
                Directory.CreateDirectory(Path.GetDirectoryName(ContentFile(file)));
                File.Copy(pair.Value, ContentFile(file));
            }

            foreach (FileRevision head in heads.Values.Where(h => !h.Action.EndsWith("delete", StringComparison.Ordinal) && !local.ContainsKey(h.DepotFile)).OrderBy(h => h.DepotFile, StringComparer.Ordinal))
                change.Files.Add(new FileRevision { DepotFile = head.DepotFile, Action = "delete", Revision = head.Revision + 1, Change = change.Number });

            if (change.Files.Count == 0)
                return Fail("No files to submit.");

            WriteChange(change);
            if (!ReadClients().Any(c => c[0] == change.Client))
                File.AppendAllText(Path.Combine(depot, "clients.txt"), change.Client + "\t" + user + "\t" + workingFolder + "\n");

            return Message("Change " + change.Number.ToString(CultureInfo.InvariantCulture) + " submitted.");
        }

        // --- depot ----------------------------------------------------------------------------

        private class Change
        {
            public int Number;
            public string User;
            public string Client;
            public long Time;
            public string Description;
            public List<FileRevision> Files = new List<FileRevision>();
        }

        private class FileRevision
        {
            public string DepotFile;
            public string Action;
            public int Revision;
            public int Change;
        }

        private static List<Change> ReadChanges()
        {
            var result = new List<Change>();
            string folder = Path.Combine(depot, "changes");
            if (!Directory.Exists(folder))
                return result;

            foreach (string file in Directory.GetFiles(folder, "*.txt"))
            {
                string[] lines = File.ReadAllLines(file, Encoding.UTF8);
                var change = new Change { Number = int.Parse(Path.GetFileNameWithoutExtension(file), CultureInfo.InvariantCulture) };
                int i = 0;
                for (; i < lines.Length && lines[i] != "desc"; i++)
                {
                    string[] parts = lines[i].Split('\t');
                    if (parts[0] == "user")
                        change.User = parts[1];
                    else if (parts[0] == "client")
                        change.Client = parts[1];
                    else if (parts[0] == "time")
                        change.Time = long.Parse(parts[1], CultureInfo.InvariantCulture);
                    else if (parts[0] == "file")
                        change.Files.Add(new FileRevision { Action = parts[1], Revision = int.Parse(parts[2], CultureInfo.InvariantCulture), DepotFile = parts[3], Change = change.Number });
                }

                change.Description = string.Join("\n", lines.Skip(i + 1));
                result.Add(change);
            }

            return result.OrderBy(c => c.Number).ToList();
        }

        private static void WriteChange(Change change)
        {
            var text = new StringBuilder();
            text.Append("user\t").Append(change.User).Append('\n');
            text.Append("client\t").Append(change.Client).Append('\n');
            text.Append("time\t").Append(change.Time.ToString(CultureInfo.InvariantCulture)).Append('\n');
            foreach (FileRevision file in change.Files)
                text.Append("file\t").Append(file.Action).Append('\t').Append(file.Revision.ToString(CultureInfo.InvariantCulture)).Append('\t').Append(file.DepotFile).Append('\n');
            text.Append("desc\n").Append(change.Description);

            string path = Path.Combine(depot, "changes", change.Number.ToString(CultureInfo.InvariantCulture) + ".txt");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text.ToString(), new UTF8Encoding(false));
        }

        /// <summary>The latest revision of every depot file as of a change.</summary>
        private static IEnumerable<FileRevision> Heads(int atChange)
        {
            var heads = new Dictionary<string, FileRevision>(StringComparer.Ordinal);
            foreach (Change change in ReadChanges().Where(c => c.Number <= atChange))
                foreach (FileRevision file in change.Files)
                    heads[file.DepotFile] = file;
            return heads.Values.OrderBy(f => f.DepotFile, StringComparer.Ordinal);
        }

        /// <summary>A file revision named by path, path@change or path#rev.</summary>
        private static FileRevision Find(string spec)
        {
            int hash = spec.LastIndexOf('#');
            if (hash >= 0 && spec.Substring(hash + 1) != "head")
            {
                string path = Unescape(spec.Substring(0, hash));
                int revision;
                if (!int.TryParse(spec.Substring(hash + 1), NumberStyles.None, CultureInfo.InvariantCulture, out revision))
                    return null;
                return ReadChanges().SelectMany(c => c.Files).FirstOrDefault(f => f.DepotFile == path && f.Revision == revision);
            }

            int atChange;
            string file = SplitSpec(hash >= 0 ? spec.Substring(0, hash) : spec, out atChange);
            return Heads(atChange).FirstOrDefault(f => f.DepotFile == file);
        }

        private static string SplitSpec(string spec, out int atChange)
        {
            atChange = int.MaxValue;
            int at = spec.LastIndexOf('@');
            if (at < 0)
                return Unescape(spec);

            string change = spec.Substring(at + 1);
            if (change != "now" && !int.TryParse(change, NumberStyles.None, CultureInfo.InvariantCulture, out atChange))
                atChange = -1;
            return Unescape(spec.Substring(0, at));
        }

        private static bool Matches(string pattern, string depotFile)
        {
            if (pattern.EndsWith("/...", StringComparison.Ordinal))
                return depotFile.StartsWith(pattern.Substring(0, pattern.Length - 3), StringComparison.Ordinal);
            if (pattern == "//...")
                return true;
            return depotFile == pattern;
        }

        private static string CommonPath(Change change)
        {
            string first = change.Files.Count == 0 ? "//depot/" : change.Files[0].DepotFile;
            string prefix = first.Substring(0, first.LastIndexOf('/') + 1);
            foreach (FileRevision file in change.Files)
                while (!file.DepotFile.StartsWith(prefix, StringComparison.Ordinal) && prefix.Length > 2)
                    prefix = prefix.Substring(0, prefix.TrimEnd('/').LastIndexOf('/') + 1);
            return Escape(prefix) + "...";
        }

        private static string ContentFile(FileRevision file)
        {
            return Path.Combine(depot, "revs", file.Change.ToString(CultureInfo.InvariantCulture), file.DepotFile.Substring(2).Replace('/', Path.DirectorySeparatorChar));
        }

        private static List<string[]> ReadClients()
        {
            string file = Path.Combine(depot, "clients.txt");
            if (!File.Exists(file))
                return new List<string[]>();
            return File.ReadAllLines(file, Encoding.UTF8).Where(l => l.Length > 0).Select(l => l.Split('\t')).ToList();
        }

        private static string ReadPassword()
        {
            string file = Path.Combine(depot, "passwords", user);
            return File.Exists(file) ? File.ReadAllText(file) : null;
        }

        private static string TicketFile()
        {
            return Path.Combine(depot, "tickets", user);
        }

        private static bool NeedsLogin()
        {
            return ReadPassword() != null && !File.Exists(TicketFile());
        }

        // Perforce writes @ # * % in file names as %40 %23 %2A %25.
        private static string Escape(string path)
        {
            return path.Replace("%", "%25").Replace("@", "%40").Replace("#", "%23").Replace("*", "%2A");
        }

        private static string Unescape(string path)
        {
            return path.Replace("%40", "@").Replace("%23", "#").Replace("%2A", "*").Replace("%2C", ",").Replace("%25", "%");
        }

        private static string Truncate(string description)
        {
            string line = description.Replace('\n', ' ');
            return (line.Length > 31 ? line.Substring(0, 31) : line) + "\n";
        }

        // --- output ---------------------------------------------------------------------------

        private static List<KeyValuePair<string, string>> Stat(params string[] pairs)
        {
            var dictionary = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("code", "stat") };
            for (int i = 0; i + 1 < pairs.Length; i += 2)
                dictionary.Add(new KeyValuePair<string, string>(pairs[i], pairs[i + 1]));
            return dictionary;
        }

        private static void Write(List<KeyValuePair<string, string>> dictionary)
        {
            Stream stdout = Console.OpenStandardOutput();
            if (marshal)
            {
                var buffer = new MemoryStream();
                buffer.WriteByte((byte)'{');
                foreach (var pair in dictionary)
                {
                    WriteString(buffer, pair.Key);
                    WriteString(buffer, pair.Value);
                }

                buffer.WriteByte((byte)'0');
                buffer.WriteTo(stdout);
            }
            else
            {
                var text = new StringBuilder();
                foreach (var pair in dictionary.Where(p => p.Key != "code"))
                    text.Append("... ").Append(pair.Key).Append(' ').Append(pair.Value.TrimEnd('\n')).Append('\n');
                text.Append('\n');
                byte[] bytes = Encoding.UTF8.GetBytes(text.ToString());
                stdout.Write(bytes, 0, bytes.Length);
            }

            stdout.Flush();
        }

        private static void WriteString(Stream stream, string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value ?? string.Empty);
            stream.WriteByte((byte)'s');
            stream.Write(BitConverter.GetBytes(bytes.Length), 0, 4);
            stream.Write(bytes, 0, bytes.Length);
        }

        private static int Message(string text)
        {
            if (marshal)
                Write(new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("code", "info"),
                    new KeyValuePair<string, string>("data", text),
                    new KeyValuePair<string, string>("level", "0")
                });
            else
            {
                byte[] bytes = Encoding.UTF8.GetBytes(text + "\n");
                Stream stdout = Console.OpenStandardOutput();
                stdout.Write(bytes, 0, bytes.Length);
                stdout.Flush();
            }

            return 0;
        }

        private static int Fail(string text)
        {
            if (marshal)
                Write(new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("code", "error"),
                    new KeyValuePair<string, string>("data", text + "\n"),
                    new KeyValuePair<string, string>("severity", "3"),
                    new KeyValuePair<string, string>("generic", "17")
                });
            else
            {
                byte[] bytes = Encoding.UTF8.GetBytes(text + "\n");
                Stream stderr = Console.OpenStandardError();
                stderr.Write(bytes, 0, bytes.Length);
                stderr.Flush();
            }

            return 1;
        }
    }
}
