// Stand-in machinery (no Android type): Android's resource table. Resource ids come from the
// generated C# `Resource` classes (any namespace; nested classes Id, Layout, Color, Drawable, ...
// of int constants) found in the loaded assemblies; resource files (layout/*.xml, values/*.xml,
// menu/*.xml, anim/*.xml, color/*.xml) come from a `Resources` folder next to each of those
// assemblies, from their embedded resources (names ending in ".layout.NAME.xml" or
// "layout/NAME.xml") and from the folders listed in ANDROID_RES_DIRS.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Android.Runtime
{
    internal static class ResTable
    {
        public static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        private static readonly object Gate = new object();
        private static readonly HashSet<Assembly> Scanned = new HashSet<Assembly>();
        private static readonly HashSet<string> ScannedDirs = new HashSet<string>();
        // kind ("id", "layout", "color", ...) -> name -> value, and back
        private static readonly Dictionary<string, Dictionary<string, int>> Ids = new Dictionary<string, Dictionary<string, int>>();
        private static readonly Dictionary<string, Dictionary<int, string>> Names = new Dictionary<string, Dictionary<int, string>>();
        // "layout/name" (lower case) -> loader of the XML text
        private static readonly Dictionary<string, Func<string>> Files = new Dictionary<string, Func<string>>();
        // "color/name", "dimen/name", "string/name" (names case-sensitive, as on Android) -> raw value from values/*.xml
        private static readonly Dictionary<string, string> Values = new Dictionary<string, string>();
        private static int _nextSynthetic = 0x7e000000;
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<(string, int), int> CanonicalCache =
            new System.Collections.Concurrent.ConcurrentDictionary<(string, int), int>();

        static ResTable()
        {
            AppDomain.CurrentDomain.AssemblyLoad += (s, e) => { lock (Gate) Scan(e.LoadedAssembly); };
        }

        private static bool _scannedAll;
        private static string _extraDirs;
        private static Assembly _hidden;

        /// <summary>
        /// A device holds one app. Tests that load both apps into one process hide the other one's
        /// resources (their names and numbers overlap); the table is then read again.
        /// </summary>
        internal static void HideApp(Assembly app)
        {
            lock (Gate)
            {
                if (_hidden == app) return;
                _hidden = app;
                Scanned.Clear();
                ScannedDirs.Clear();
                Ids.Clear();
                Names.Clear();
                Files.Clear();
                Values.Clear();
                CanonicalCache.Clear();
                _scannedAll = false;
                _extraDirs = null;
            }
        }

        /// <summary>
        /// Scans the assemblies loaded so far, once (later ones come through AssemblyLoad), and the
        /// ANDROID_RES_DIRS folders, again when the variable changes.
        /// </summary>
        private static void EnsureScanned()
        {
            if (!_scannedAll)
            {
                _scannedAll = true;
                foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                    if (!Scanned.Contains(a)) Scan(a);
            }
            var extra = System.Environment.GetEnvironmentVariable("ANDROID_RES_DIRS");
            if (extra == _extraDirs) return;
            _extraDirs = extra;
            if (!string.IsNullOrEmpty(extra))
                foreach (var d in extra.Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries))
                    AddDirectory(d);
        }

        private static void Scan(Assembly a)
        {
            if (a == _hidden || !Scanned.Add(a) || a.IsDynamic) return;
            var name = a.GetName().Name ?? "";
            if (name.StartsWith("System", StringComparison.Ordinal) || name.StartsWith("Microsoft", StringComparison.Ordinal) || name == "mscorlib" || name == "netstandard") return;
            Type[] types;
            try { types = a.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            var found = false;
            foreach (var t in types)
            {
                if (t.Name != "Resource" || t.IsNested) continue;
                foreach (var kindType in t.GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic))
                {
                    var kind = Kind(kindType.Name);
                    foreach (var f in kindType.GetFields(BindingFlags.Public | BindingFlags.Static))
                    {
                        if (f.FieldType != typeof(int)) continue;
                        Register(kind, f.Name, (int)f.GetValue(null));
                        found = true;
                    }
                }
            }
            if (!found) return;
            foreach (var res in a.GetManifestResourceNames())
            {
                var n = res.Replace('\\', '/');
                if (!n.EndsWith(".xml", StringComparison.OrdinalIgnoreCase)) continue;
                var parts = n.Substring(0, n.Length - 4).Split('/', '.');
                if (parts.Length < 2) continue;
                var key = (parts[parts.Length - 2] + "/" + parts[parts.Length - 1]).ToLowerInvariant();
                var resName = res;
                AddFile(key, () => { using var s = a.GetManifestResourceStream(resName); using var r = new StreamReader(s); return r.ReadToEnd(); });
            }
            if (!string.IsNullOrEmpty(a.Location))
                AddDirectory(Path.Combine(Path.GetDirectoryName(a.Location), "Resources"));
        }

        private static void AddDirectory(string dir)
        {
            if (!Directory.Exists(dir) || !ScannedDirs.Add(Path.GetFullPath(dir))) return;
            foreach (var sub in Directory.GetDirectories(dir))
                foreach (var file in Directory.GetFiles(sub, "*.xml"))
                {
                    var path = file;
                    AddFile((Path.GetFileName(sub) + "/" + Path.GetFileNameWithoutExtension(file)).ToLowerInvariant(), () => File.ReadAllText(path));
                }
        }

        private static void AddFile(string key, Func<string> load)
        {
            if (key.StartsWith("values/", StringComparison.Ordinal))
            {
                try { ReadValues(load()); }
                catch (Exception e) { Console.Error.WriteLine($"Android stand-in: cannot read {key}: {e.Message}"); }
                return;
            }
            if (!Files.ContainsKey(key)) Files[key] = load;
        }

        private static void ReadValues(string xml)
        {
            foreach (var e in XDocument.Parse(xml).Root.Elements())
            {
                var name = (string)e.Attribute("name");
                if (name == null) continue;
                var kind = e.Name.LocalName == "item" ? (string)e.Attribute("type") ?? "" : e.Name.LocalName;
                if (kind == "dimen") kind = "dimension";
                if (kind == "id") { Register("id", name, null); continue; }
                Values[kind + "/" + name] = e.Value.Trim();
            }
        }

        /// <summary>Maps a generated class name (Id, Layout, Animation, Dimension ...) to a kind.</summary>
        public static string Kind(string className)
        {
            switch (className)
            {
                case "Animation": return "anim";
                case "Dimension": return "dimension";
                case "Attribute": return "attr";
                default: return className.ToLowerInvariant();
            }
        }

        private static void Register(string kind, string name, int? value)
        {
            if (!Ids.TryGetValue(kind, out var byName)) Ids[kind] = byName = new Dictionary<string, int>(StringComparer.Ordinal);
            if (!Names.TryGetValue(kind, out var byValue)) Names[kind] = byValue = new Dictionary<int, string>();
            if (value == null)
            {
                if (byName.ContainsKey(name)) return;
                // Ids with no Resource constant, such as an @+id in a layout or an item of type id
                // in values XML, get numbers counting up from 0x7e000001 in the order they are
                // first asked for, whereas Android's resource compiler fixes every id when the app
                // is built.
                value = ++_nextSynthetic;
            }
            CanonicalCache.Clear();
            if (!byName.TryGetValue(name, out var first)) byName[name] = value.Value;
            else if (first != value.Value)
                Console.Error.WriteLine($"Android stand-in: Resource.{kind}.{name} has two values ({first}, {value}); give a name one value in every Resource class");
            if (byValue.TryGetValue(value.Value, out var other) && !string.Equals(other, name, StringComparison.Ordinal))
                Console.Error.WriteLine($"Android stand-in: Resource.{kind} value {value} is used by both '{other}' and '{name}'; '{other}' wins");
            else
                byValue[value.Value] = name;
        }

        public static string Name(string kind, int value)
        {
            lock (Gate)
            {
                EnsureScanned();
                return Names.TryGetValue(kind, out var m) && m.TryGetValue(value, out var n) ? n : null;
            }
        }

        /// <summary>The value of a resource name; ids unknown to every Resource class get a new value.</summary>
        public static int Id(string kind, string name, bool create = true)
        {
            lock (Gate)
            {
                EnsureScanned();
                if (Ids.TryGetValue(kind, out var m) && m.TryGetValue(name, out var v)) return v;
                if (!create) return 0;
                Register(kind, name, null);
                return Ids[kind][name];
            }
        }

        /// <summary>The first value registered for the value's name: ids of one name match across Resource classes.</summary>
        public static int Canonical(string kind, int value) =>
            CanonicalCache.GetOrAdd((kind, value), k => Name(k.Item1, k.Item2) is string n ? Id(k.Item1, n, false) : k.Item2);

        public static bool SameId(int a, int b) => a == b || (a != -1 && b != -1 && a != 0 && b != 0 && Canonical("id", a) == Canonical("id", b));

        public static string IdName(int id) => id == 0 || id == -1 ? null : Name("id", id);

        /// <summary>The XML of a resource file, e.g. File("layout", Resource.Layout.x).</summary>
        public static XElement Xml(string folder, int id, string kind = null)
        {
            var name = Name(kind ?? folder, id);
            if (name == null) throw new Android.Content.Res.Resources.NotFoundException($"No Resource.{kind ?? folder} has the value {id}");
            return Xml(folder, name, true);
        }

        public static XElement Xml(string folder, string name, bool required)
        {
            Func<string> load;
            lock (Gate)
            {
                EnsureScanned();
                Files.TryGetValue((folder + "/" + name).ToLowerInvariant(), out load);
            }
            if (load == null)
            {
                if (required) throw new Android.Content.Res.Resources.NotFoundException($"Resource file {folder}/{name}.xml not found (looked in the Resources folder beside and embedded in each assembly with a Resource class, and ANDROID_RES_DIRS)");
                return null;
            }
            return XDocument.Parse(load()).Root;
        }

        public static string Value(string kind, string name)
        {
            lock (Gate)
            {
                EnsureScanned();
                return Values.TryGetValue(kind + "/" + name, out var v) ? v : null;
            }
        }

        /// <summary>Resolves "@string/x", "@color/x", "@android:color/x" and literals.</summary>
        public static string Resolve(string raw, int depth = 0)
        {
            if (raw == null || !raw.StartsWith("@", StringComparison.Ordinal) || raw.StartsWith("@+", StringComparison.Ordinal) || depth > 10) return raw;
            var body = raw.Substring(1);
            // The android: prefix is only dropped, so an app value of the same name is found
            // before the few framework colours below; Android keeps framework and app resources
            // apart.
            if (body.StartsWith("android:", StringComparison.Ordinal)) body = body.Substring(8);
            var slash = body.IndexOf('/');
            if (slash < 0) return raw;
            var kind = body.Substring(0, slash);
            var name = body.Substring(slash + 1);
            if (kind == "dimen") kind = "dimension";
            var v = Value(kind, name);
            if (v == null && kind == "color")
            {
                var sel = Xml("color", name, false);
                // A colour selector file gives the colour of its last item, whatever that item's
                // states, whereas Android's getColor takes the selector's default colour.
                if (sel != null) v = (string)sel.Elements().LastOrDefault()?.Attribute(AndroidNs + "color");
                if (v == null && AndroidColors.TryGetValue(name, out var c)) v = c;
            }
            return v == null ? raw : Resolve(v, depth + 1);
        }

        private static readonly Dictionary<string, string> AndroidColors = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["white"] = "#FFFFFFFF", ["black"] = "#FF000000", ["transparent"] = "#00000000",
            ["holo_orange_light"] = "#FFFFBB33", ["HoloOrangeLight"] = "#FFFFBB33", ["darker_gray"] = "#FFAAAAAA"
        };

        /// <summary>A colour resource as #AARRGGBB (black when it has no value).</summary>
        public static string ColorString(int id)
        {
            var name = Name("color", id);
            if (name == null) throw new Android.Content.Res.Resources.NotFoundException($"No Resource.Color has the value {id}");
            // A value that is not a # literal yields black here, where Android's getColor throws
            // Resources.NotFoundException.
            return NormalizeColor(Resolve("@color/" + name)) ?? "#FF000000";
        }

        public static string NormalizeColor(string c)
        {
            if (c == null || !c.StartsWith("#", StringComparison.Ordinal)) return null;
            var h = c.Substring(1).ToUpperInvariant();
            switch (h.Length)
            {
                case 3: h = "FF" + string.Concat(h.Select(x => new string(x, 2))); break;
                case 4: h = string.Concat(h.Select(x => new string(x, 2))); break;
                case 6: h = "FF" + h; break;
                case 8: break;
                default: return null;
            }
            return "#" + h;
        }

        public static int ColorArgb(int id) => unchecked((int)uint.Parse(ColorString(id).Substring(1), NumberStyles.HexNumber));

        /// <summary>A dimension in pixels (density 1: dp = sp = px).</summary>
        public static float Dimension(int id)
        {
            var name = Name("dimension", id);
            var v = name == null ? null : Resolve("@dimen/" + name);
            // An id with no dimension name or value gives 0 here; Android's getDimension throws
            // Resources.NotFoundException for it.
            if (v == null) return 0;
            // Only the leading number is kept and the unit is dropped, so "2in" gives 2 and
            // "12.5sp" gives 12.5, whereas Android multiplies in, mm and pt by the screen's dots
            // per inch.
            var digits = new string(v.TakeWhile(ch => char.IsDigit(ch) || ch == '.' || ch == '-').ToArray());
            return float.TryParse(digits, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : 0;
        }
    }
}
