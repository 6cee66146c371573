/*
 * Maps file extensions, language names and window frames to Visual Studio editor and language
 * service GUIDs. Three lookup tables are built lazily, once, from the HKLM registry under the
 * local registry root. EditorTypes holds editor GUIDs per extension, SupportedMultistageLanguges
 * holds editor factory entries with priorities and views per extension, and DocumentTypes holds
 * the de-duplicated GUIDs of the built-in document extensions. Initialize must supply a service
 * provider before either registry-backed table is first built, because building them queries
 * SLocalRegistry. Unknown extensions and names fall back to TextEditorType or
 * TextLanguageServiceGuid.
 */
using Devart.ReviewAssistant.Common;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Devart.ReviewAssistant
{
    public static class VsLanguageServiceUtils
    {
        private static IServiceProvider _ServiceProvider;
        /// <summary>
        /// Maps an extension (lowercase, with dot) to the editor factory entries read from Language
        /// Services; filled by CreateSupportedMultistageLanguges.
        /// </summary>
        private static Dictionary<string, List<LanguageServiceEntry>> _supportedMultistageLanguges;
        /// <summary>
        /// Maps an extension (lowercase, with dot) to GUIDs gathered from the Editors key,
        /// PartialViewProvider and File Extensions. A list can stay empty when it was added but
        /// parsing its GUID then failed.
        /// </summary>
        private static Dictionary<string, List<Guid>> _editorTypes;
        /// <summary>
        /// Cache of the names in _userLanguagesMap, built on the first read of
        /// SupportedUserLanguageNames.
        /// </summary>
        private static List<string> _langExtensions;
        private static List<Guid> _DocumentTypes;

        public static readonly Guid TextEditorType = new Guid("{8E7B96A8-E33D-11D0-A6D5-00C04FB67F6A}");
        public static readonly Guid BinaryEditorType = new Guid("{25f7e850-ffa3-11d1-b4bf-00c04f79efbc}");
        public static readonly Guid TextLanguageServiceGuid = new Guid("{F4CFDC49-4652-42C8-83B7-4E1F497435C9}");

        /// <summary>
        /// Extensions for which the registered default editor is tried first. Array.IndexOf matches
        /// them exactly and case-sensitively, so repeated entries such as ".h" are harmless.
        /// </summary>
        private static readonly string[] _documentExtensions =
        {
            ".css",
            ".css_t",
            ".js",
            ".rb",
            ".rbw",
            ".resx",
            ".htm",
            ".html",
            ".aspx",
            ".ascx",
            ".config",
            ".cs",
            ".cs_",
            ".csi",
            ".h",
            ".xml",
            ".log",
            ".java",
            ".for",
            ".ini",
            ".inl",
            ".diff",
            ".diff_",
            ".path",
            ".par",
            ".asp",
            ".as",
            ".lua",
            ".map",
            ".po",
            ".grpc",
            ".c",
            ".cpp",
            ".cpp_q",
            ".h",
            ".h_",
            ".h_q",
            ".inl",
            ".inl_q",
        };

        /// <summary>
        /// Language names used as subkey names under the Editors registry key, each with the
        /// extension under which its GUID is stored. "XAML" and "XML" both feed ".xml", and both
        /// ASP.NET names feed ".aspx".
        /// </summary>
        private static readonly Dictionary<string, string> _extensionsByLanguages = new Dictionary<string, string>()
        {
            {"HTML", ".html"},
            {"CSS", ".css"},
            {"JavaScript", ".js"},
            {"Ruby", ".rb"},
            {"XAML", ".xml"},
            {"RESX", ".resx"},
            {"ASP.NET", ".aspx"},
            {"ASP.NET/C#", ".aspx"},
            {"XML", ".xml"},
            {"C#", ".cs"}
        };

        /// <summary>
        /// Display names offered to users, each with the extension whose GUIDs represent that name
        /// in the name-based lookups.
        /// </summary>
        private static readonly Dictionary<string, string> _userLanguagesMap = new Dictionary<string, string>()
        {
            {"XML", ".xml"},
            {"JavaScript", ".js" },
            {"Ruby", ".rb" },
            {"CSS", ".css" },
            {"ASPX", ".aspx" },
            {"ASCX", ".ascx" },
            {"Text", ".cs" },
            {"Config", ".config" },
            {"Visual Basic", ".h" },
            {"HTML", ".html" },
            {"JSON", ".xml" },
        };

        /// <summary>
        /// Names checked by IsNewWindowSupported. A name absent from _extensionsByLanguages, such
        /// as "Text", is passed on as if it were the extension itself.
        /// </summary>
        private static readonly string[] _supportedLanguageNames = new string[]
        {
            "HTML",
            "ASP.NET",
            "ASP.NET/C#",
            "Text",
            "XML",
            "CSS",
            "JavaScript"
        };

        /// <summary>
        /// Returns a new array on each call, in the dictionary's enumeration order, so callers
        /// cannot change the cache.
        /// </summary>
        public static string[] SupportedUserLanguageNames
        {
            get
            {
                if (_langExtensions == null)
                {
                    _langExtensions = new List<string>();
                    foreach (var value in _userLanguagesMap.Keys)
                    {
                        _langExtensions.Add(value);
                    }
                }
                return _langExtensions.ToArray();
            }
        }

        public static Guid XmlLanguageServiceGuid
        {
            get
            {
                // Takes the last GUID of the ".xml" list; the Count check covers a list that was
                // left empty.
                var list = GetLanguageServiceGuidsByExtension(".xml");
                return list.Count > 0 ? list[list.Count - 1] : TextLanguageServiceGuid;
            }
        }

        /// <summary>
        /// Built on first access; SupportedMultistageLanguges and EditorTypes below use the same
        /// lazy pattern.
        /// </summary>
        private static List<Guid> DocumentTypes
        {
            get
            {
                if (_DocumentTypes == null)
                {
                    CreateDocumentTypes();
                }
                return _DocumentTypes;
            }
        }

        private static Dictionary<string, List<LanguageServiceEntry>> SupportedMultistageLanguges
        {
            get
            {
                if (_supportedMultistageLanguges == null)
                {
                    CreateSupportedMultistageLanguges();
                }
                return _supportedMultistageLanguges;
            }
        }

        private static Dictionary<string, List<Guid>> EditorTypes
        {
            get
            {
                if (_editorTypes == null)
                {
                    CreateEditorTypes();
                }

                return _editorTypes;
            }
        }

        #region Class LanguageServiceEntry

        /// <summary>
        /// Mutable record for one editor factory registration: extension, editor GUID, priority and
        /// preferred view. A new instance has priority 0 and empty GUIDs, and GetEditorInfo relies
        /// on that as its starting candidate.
        /// </summary>
        private sealed class LanguageServiceEntry
        {
            private string _languageExtension;
            private Guid _editorGuid;
            private int _priority;
            private Guid _viewGuid;

            public LanguageServiceEntry()
            {
            }

            public string GetLanguageExtension()
            {
                return _languageExtension;
            }

            public void SetLanguageExtension(string value)
            {
                _languageExtension = value;
            }

            public Guid GetEditorGuid()
            {
                return _editorGuid;
            }

            public void SetEditorGuid(Guid value)
            {
                _editorGuid = value;
            }

            public int GetPriority()
            {
                return _priority;
            }

            public void SetPriority(int value)
            {
                _priority = value;
            }

            public Guid GetViewGuid()
            {
                return _viewGuid;
            }

            public void SetViewGuid(Guid value)
            {
                _viewGuid = value;
            }
        }

        #endregion Class LanguageServiceEntry

        /// <summary>
        /// Only stores the provider. It must run before any lookup that builds EditorTypes or
        /// SupportedMultistageLanguges.
        /// </summary>
        public static void Initialize(IServiceProvider srvProvider)
        {
            _ServiceProvider = srvProvider;
        }

        #region Methods for getting language info

        /// <summary>
        /// Picks the entry with the strictly highest priority and keeps the earlier entry on ties.
        /// With checkTextView, only entries whose view is TextView or Code qualify. The search
        /// starts from a blank priority-0 entry, so when nothing qualifies both returned GUIDs are
        /// Guid.Empty. Example: given {priority 50, Designer} and {priority 30, Code},
        /// checkTextView selects the second and no check selects the first.
        /// </summary>
        public static Guid GetEditorInfo(string languageExt, bool checkTextView, out Guid viewGuid)
        {
            var editors = FindEditorInfo(languageExt);
            var editor = new LanguageServiceEntry();

            foreach (var e in editors)
            {
                var isViewTypeOk = !checkTextView || e.GetViewGuid() == VSConstants.LOGVIEWID_TextView || e.GetViewGuid() == VSConstants.LOGVIEWID_Code;

                // & evaluates both operands; for bools the result is the same as &&.
                if (editor.GetPriority() < e.GetPriority() & isViewTypeOk)
                    editor = e;

            }
            viewGuid = editor.GetViewGuid();
            return editor.GetEditorGuid();
        }

        /// <summary>
        /// True only when the frame's language service is in DocumentTypes and the frame has a code
        /// window or a text view.
        /// </summary>
        public static bool IsDefaultEditorSupported(IVsWindowFrame docFrame)
        {
            return IsDefaultEditorSupported(GetLanguageServiceGuidByFrame(docFrame)) && IsTextBufferExist(docFrame);
        }

        public static bool IsDefaultEditorSupported(string languageExt)
        {
            return Array.IndexOf(_documentExtensions, languageExt) >= 0;
        }

        /// <summary>
        /// Same test as above, but against the language services of _supportedLanguageNames instead
        /// of DocumentTypes.
        /// </summary>
        public static bool IsNewWindowSupported(IVsWindowFrame docFrame)
        {
            return IsNewWindowSupported(GetLanguageServiceGuidByFrame(docFrame)) && IsTextBufferExist(docFrame);
        }

        public static bool IsTextEditor(IVsWindowFrame docFrame)
        {
            return GetDocumentEditorType(docFrame) == TextEditorType;
        }

        #endregion Methods for getting language info
        #region Private methods

        private static void CreateEditorTypes()
        {
            (_ServiceProvider.GetService(typeof(SLocalRegistry)) as ILocalRegistry2).GetLocalRegistryRoot(out string registryRoot);
            _editorTypes = new Dictionary<string, List<Guid>>();

            // Pass 1: each name in _extensionsByLanguages is opened as a subkey of Editors, and
            // its default value is parsed as a GUID. A failure for one name is swallowed and the
            // remaining names continue.
            using (var editorHive = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registryRoot + @"\Editors", false))
            {
                foreach (var kvp in _extensionsByLanguages)
                {
                    var extension = kvp.Value.ToLower();
                    try
                    {
                        using (var editorInfo = editorHive.OpenSubKey(kvp.Key))
                        {
                            if (editorInfo != null)
                            {
                                if (!_editorTypes.TryGetValue(extension, out var list))
                                {
                                    list = new List<Guid>();
                                    _editorTypes.Add(extension, list);
                                }
                                list.Add(new Guid(editorInfo.GetValue(string.Empty) as string));
                            }
                        }
                    }
                    catch
                    { }
                }
            }

            // Pass 2: each PartialViewProvider subkey is named by an extension. It adds its
            // default-value GUID only when that extension has no list yet. A missing key yields no
            // subkeys.
            using (var partionKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registryRoot + @"\Editors" + @"\PartialViewProvider", false))
            {
                foreach (var subKeyName in partionKey?.GetSubKeyNames() ?? new string[0])
                {
                    try
                    {
                        using (var partionValue = partionKey.OpenSubKey(subKeyName))
                        {
                            if (!_editorTypes.ContainsKey(subKeyName.ToLower()))
                            {
                                var list = new List<Guid>();
                                list.Add(new Guid(partionValue.GetValue(string.Empty) as string));
                                _editorTypes.Add(subKeyName.ToLower(), list);
                            }
                        }
                    }
                    catch
                    { }
                }
            }

            // Pass 3 runs only when ".xml" was found. Every extension listed in a File Extensions
            // subkey's "Extensions" value gets its own copy of the ".xml" editor list unless it is
            // already present; for example, "xsd; xslt" gives ".xsd" and ".xslt".
            if (_editorTypes.TryGetValue(".xml", out var xandEditors))
            {
                var registryPath = registryRoot + @"\Languages\File Extensions";

                using (var langKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registryPath, false))
                {
                    foreach (var hive in langKey.GetSubKeyNames())
                    {
                        using (var keyValue = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registryPath + @"\" + hive, false))
                        {
                            var extInfo = keyValue.GetValue("Extensions") as string;
                            if (extInfo != null)
                            {
                                foreach (var ext in extInfo.Split(';'))
                                {
                                    var extName = "." + ext.Trim().ToLower();
                                    if ((ext != ".xml") && !_editorTypes.ContainsKey(extName))
                                    {
                                        _editorTypes.Add(extName, new List<Guid>(xandEditors));
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads each Language Services subkey, whose name is a service GUID; the value names of
        /// its EditorFactory key are extensions and their values are priorities. Each entry's view
        /// defaults to Primary and is then narrowed from the value names of
        /// EditorFactory\&lt;ext&gt;, preferring TextView, then Code, then Designer. Subkeys
        /// without EditorFactory are skipped. Any parse failure stops processing of that subkey,
        /// while entries already added stay.
        /// </summary>
        private static void CreateSupportedMultistageLanguges()
        {
            (_ServiceProvider.GetService(typeof(SLocalRegistry)) as ILocalRegistry2).GetLocalRegistryRoot(out string registryRoot);
            using (var langHive = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registryRoot + @"\Languages\Language Services", false))
            {
                _supportedMultistageLanguges = new Dictionary<string, List<LanguageServiceEntry>>();
                // fill service guids
                foreach (var subKeyName in langHive.GetSubKeyNames())
                {
                    try
                    {
                        using (var lgKey = langHive.OpenSubKey(subKeyName + @"\EditorFactory"))
                        {
                            if (lgKey == null)
                            {
                                continue;
                            }

                            var serviceGuid = new Guid(subKeyName);
                            foreach (var langExt in lgKey.GetValueNames())
                            {
                                if (!string.IsNullOrEmpty(langExt))
                                {
                                    LanguageServiceEntry note = new LanguageServiceEntry();
                                    note.SetEditorGuid(serviceGuid);
                                    note.SetLanguageExtension("." + langExt.ToLower());
                                    // The cast throws unless the value is a DWORD; the exception
                                    // is caught below.
                                    note.SetPriority((int)lgKey.GetValue(langExt));
                                    note.SetViewGuid(VSConstants.LOGVIEWID_Primary);

                                    using (var langSubKeyName = langHive.OpenSubKey(subKeyName + @"\EditorFactory\" + langExt))
                                    {
                                        if (langSubKeyName != null)
                                        {
                                            // The default (empty) value name maps to Guid.Empty;
                                            // any other name must parse as a GUID.
                                            var availableViewGuids = Array.ConvertAll(langSubKeyName.GetValueNames(), delegate (string s) { return string.IsNullOrEmpty(s) ? Guid.Empty : new Guid(s); });
                                            if (Array.IndexOf(availableViewGuids, VSConstants.LOGVIEWID_TextView) >= 0)
                                            {
                                                note.SetViewGuid(VSConstants.LOGVIEWID_TextView);
                                            }
                                            else if (Array.IndexOf(availableViewGuids, VSConstants.LOGVIEWID_Code) >= 0)
                                            {
                                                note.SetViewGuid(VSConstants.LOGVIEWID_Code);
                                            }
                                            else if (Array.IndexOf(availableViewGuids, VSConstants.LOGVIEWID_Designer) >= 0)
                                            {
                                                note.SetViewGuid(VSConstants.LOGVIEWID_Designer);
                                            }
                                        }
                                    }
                                    if (_supportedMultistageLanguges.ContainsKey(note.GetLanguageExtension()))
                                    {
                                        _supportedMultistageLanguges[note.GetLanguageExtension()].Add(note);
                                    }
                                    else
                                    {
                                        _supportedMultistageLanguges.Add(note.GetLanguageExtension(), new List<LanguageServiceEntry>() { note });
                                    }
                                }
                            }
                        }
                    }
                    catch
                    { }
                }
            }
        }

        /// <summary>
        /// Union, without repeats, of the language service GUIDs of every _documentExtensions
        /// entry. Unregistered extensions contribute TextLanguageServiceGuid.
        /// </summary>
        private static void CreateDocumentTypes()
        {
            if (_DocumentTypes != null)
                return;

            _DocumentTypes = new List<Guid>();

            foreach (var ext in _documentExtensions)
            {
                foreach (var guid in GetLanguageServiceGuidsByExtension(ext))
                {
                    if (!_DocumentTypes.Contains(guid))
                        _DocumentTypes.Add(guid);
                }
            }
        }

        /// <summary>
        /// For known extensions, returns the cached list itself, so callers must only read it.
        /// Otherwise it returns a new one-entry list for the text editor with TextView and priority
        /// 1, which beats the priority-0 starting candidate in GetEditorInfo.
        /// </summary>
        private static List<LanguageServiceEntry> FindEditorInfo(string languageExt)
        {
            if (!String.IsNullOrEmpty(languageExt))
            {
                if (SupportedMultistageLanguges.ContainsKey(languageExt))
                {
                    return SupportedMultistageLanguges[languageExt];
                }
            }
            var notes = new List<LanguageServiceEntry>();
            var note = new LanguageServiceEntry();
            note.SetEditorGuid(TextEditorType);
            note.SetViewGuid(VSConstants.LOGVIEWID_TextView);
            note.SetPriority(1);
            notes.Add(note);

            return notes;
        }

        /// <summary>
        /// Returns Guid.Empty for a null frame. When the frame reports no editor type, the document
        /// data's editor type is used instead.
        /// </summary>
        private static Guid GetDocumentEditorType(IVsWindowFrame docFrame)
        {
            if (docFrame == null)
                return Guid.Empty;

            Guid editorTypeGuid = VsDocumentUtils.GetDocumentEditorTypeGuid(docFrame);
            if (editorTypeGuid == Guid.Empty)
            {
                var docData = VsDocumentUtils.GetDocumentData<IVsPersistDocData>(docFrame);
                if (docData != null)
                {
                    docData.GetGuidEditorType(out editorTypeGuid);
                }
            }
            return editorTypeGuid;
        }

        /// <summary>
        /// True when langGuid belongs to any of the listed names. For example, "Text" is looked up
        /// as an extension, finds nothing and yields TextLanguageServiceGuid, so plain-text frames
        /// count as supported.
        /// </summary>
        private static bool IsNewWindowSupported(Guid langGuid)
        {
            foreach (var name in _supportedLanguageNames)
            {
                var ext = _extensionsByLanguages.ContainsKey(name) ? _extensionsByLanguages[name] : name;
                foreach (var guid in GetLanguageServiceGuidsByExtension(ext))
                {
                    if (guid == langGuid)
                        return true;
                }
            }
            return false;
        }

        private static bool IsDefaultEditorSupported(Guid langGuid)
        {
            return DocumentTypes.Contains(langGuid);
        }

        private static bool IsTextBufferExist(IVsWindowFrame docFrame)
        {
            return VsDocumentUtils.GetCodeWindow(docFrame) != null || VsDocumentUtils.GetTextView(docFrame) != null;
        }

        #endregion Private methods
        #region LanguageService utils

        public static Guid GetLanguageServiceGuidByExtension(string languageExt, string filePath)
        {
            return GetLanguageServiceGuidByExtension(languageExt, filePath, out var isRegistered);
        }

        /// <summary>
        /// Returns the last GUID of the extension's list when the extension is registered;
        /// otherwise returns TextLanguageServiceGuid with isRegistered false. Example: ".xml"
        /// missing from EditorTypes yields [TextLanguageServiceGuid] with isRegistered still true,
        /// while ".foo" yields the same GUID with false.
        /// </summary>
        public static Guid GetLanguageServiceGuidByExtension(string languageExt, string filePath, out bool isRegistered)
        {
            isRegistered = true;
            var list = GetLanguageServiceGuidsByExtension(languageExt, out isRegistered);
            if ((list.Count > 0) & isRegistered)
            {
                return list[list.Count - 1];
            }
            isRegistered = false;
            return TextLanguageServiceGuid;
        }

        public static List<Guid> GetLanguageServiceGuidsByExtension(string languageExt)
        {
            return GetLanguageServiceGuidsByExtension(languageExt, out var isRegistered);
        }

        /// <summary>
        /// The key lookup is case-sensitive against lowercase keys, and a null languageExt throws
        /// ArgumentNullException from the dictionary. Known keys return the cached list. ".xml"
        /// counts as registered even when it is absent.
        /// </summary>
        public static List<Guid> GetLanguageServiceGuidsByExtension(string languageExt, out bool isRegistered)
        {
            isRegistered = true;
            if (EditorTypes.ContainsKey(languageExt))
            {
                return EditorTypes[languageExt];
            }
            isRegistered = (languageExt.ToLower() == ".xml");
            return new List<Guid>() { TextLanguageServiceGuid };
        }

        /// <summary>
        /// Falls back to TextLanguageServiceGuid only when docData is null.
        /// </summary>
        public static Guid GetLanguageServiceGuidByEditor(IVsTextLines docData)
        {
            var guid = TextLanguageServiceGuid;
            if (docData != null)
            {
                docData.GetLanguageServiceID(out guid);
            }

            return guid;
        }

        /// <summary>
        /// Last GUID of the mapped extension; unknown names get TextLanguageServiceGuid.
        /// </summary>
        public static Guid GetLanguageServiceGuidByName(string languageName)
        {
            var list = GetLanguageServiceGuidsByName(languageName);
            return list.Count > 0 ? list[list.Count - 1] : TextLanguageServiceGuid;
        }

        public static List<Guid> GetLanguageServiceGuidsByName(string languageName)
        {
            return _userLanguagesMap.ContainsKey(languageName) ? GetLanguageServiceGuidsByExtension(_userLanguagesMap[languageName]) : new List<Guid> { TextLanguageServiceGuid };
        }

        /// <summary>
        /// Unlike the other lookups, this one returns Guid.Empty rather than the text service when
        /// the frame has no text buffer.
        /// </summary>
        public static Guid GetLanguageServiceGuidByFrame(IVsWindowFrame docFrame)
        {
            var languageGuid = Guid.Empty;
            var textBuffer = VsDocumentUtils.GetTextBuffer(docFrame);

            if (textBuffer != null)
            {
                textBuffer.GetLanguageServiceID(out languageGuid);
            }

            return languageGuid;
        }

        /// <summary>
        /// Returns an empty string for names not in _userLanguagesMap.
        /// </summary>
        public static string GetLanguageServiceExtension(string languageName)
        {
            return _userLanguagesMap.ContainsKey(languageName) ? _userLanguagesMap[languageName] : string.Empty;
        }

        /// <summary>
        /// Reverse lookup in _userLanguagesMap order: the first name whose extension's GUIDs
        /// contain langGuid wins, so names that share a GUID, for example through the
        /// TextLanguageServiceGuid fallback, resolve to the earliest one. Returns an empty string
        /// when nothing matches.
        /// </summary>
        public static string GetLanguageServiceName(Guid langGuid)
        {
            foreach (var kvp in _userLanguagesMap)
            {
                foreach (var guid in GetLanguageServiceGuidsByExtension(kvp.Value))
                {
                    if (guid == langGuid)
                    {
                        return kvp.Key;
                    }
                }
            }
            return string.Empty;
        }

        #endregion LanguageService utils
    }
}
