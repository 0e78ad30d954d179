// Stand-in machinery (no Android type): builds a view tree from layout XML. Element names are
// resolved to view classes: plain names to Android.Widget/Android.Views/Android.Webkit, dotted names
// (Java "androidx.recyclerview.widget.RecyclerView" or Xamarin "mynamespace.MyView") to the loaded
// class with that full name ignoring case (leading "com."/"io." dropped), else by simple name.
// Unknown elements become a FrameLayout (with children), TextView (with text) or View.
// <include>, <merge> and <fragment>/<FragmentContainerView android:name> are handled.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.Fragment.App;

namespace Android.Runtime
{
    internal static class Inflater
    {
        private static readonly ConcurrentDictionary<string, Type> Types = new ConcurrentDictionary<string, Type>();
        private static readonly XNamespace A = ResTable.AndroidNs;

        public static View Inflate(Context context, int layoutId, ViewGroup root, bool attach, FragmentManager fragments)
        {
            var xml = ResTable.Xml("layout", layoutId);
            return Inflate(context, xml, root, attach, fragments);
        }

        private static View Inflate(Context context, XElement xml, ViewGroup root, bool attach, FragmentManager fragments)
        {
            if (xml.Name.LocalName == "merge")
            {
                // Android also throws when attachToRoot is false, but here a merge only needs a
                // root. The attach flag is ignored and the children always join root.
                if (root == null) throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                AddChildren(context, xml, root, fragments);
                return root;
            }
            var view = Create(context, xml, root, fragments);
            if (root != null && attach)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        private static void AddChildren(Context context, XElement xml, ViewGroup parent, FragmentManager fragments)
        {
            foreach (var child in xml.Elements())
            {
                var name = child.Name.LocalName;
                // Android gives focus to the parent for requestFocus and sets a tag on it for tag;
                // here both elements are skipped with no effect.
                if (name == "requestFocus" || name == "tag") continue;
                if (name == "include")
                {
                    var layout = ResTable.Resolve((string)child.Attribute("layout"));
                    var included = ResTable.Xml("layout", layout.Substring(layout.IndexOf('/') + 1), true);
                    var v = Inflate(context, included, parent, included.Name.LocalName == "merge", fragments);
                    if (included.Name.LocalName != "merge")
                    {
                        Apply(v, child);
                        parent.AddView(v);
                    }
                    continue;
                }
                var view = Create(context, child, parent, fragments);
                if (view.Parent == null) parent.AddView(view);
            }
        }

        private static View Create(Context context, XElement e, ViewGroup parent, FragmentManager fragments)
        {
            var tag = e.Name.LocalName;
            var fragmentClass = (string)e.Attribute(A + "name") ?? (string)e.Attribute("class");
            if ((tag == "fragment" || tag.EndsWith("FragmentContainerView", StringComparison.Ordinal)) && fragmentClass != null)
                return CreateFragment(context, e, fragmentClass, parent, fragments);
            if (tag == "view") tag = (string)e.Attribute("class") ?? "View";

            var type = ViewType(tag, e);
            // The attribute set passed to view constructors holds nothing, unlike Android, so a
            // custom view cannot read its XML attributes from it. Only what Apply sets reaches the
            // view.
            var attrs = new XmlAttributeSet();
            View view;
            try
            {
                var ctor = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
                view = ctor != null
                    ? (View)ctor.Invoke(new object[] { context, attrs })
                    : (View)Activator.CreateInstance(type, context);
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                throw new InflateException($"Error inflating class {tag}: {ex.InnerException.Message}", ex.InnerException);
            }
            Apply(view, e);
            if (view is ViewGroup group) AddChildren(context, e, group, fragments);
            return view;
        }

        private static View CreateFragment(Context context, XElement e, string className, ViewGroup parent, FragmentManager fragments)
        {
            var type = FindType(className, typeof(Fragment)) ?? throw new InflateException($"Fragment class {className} not found");
            var idAttr = (string)e.Attribute(A + "id");
            var id = idAttr == null ? 0 : ResTable.Id("id", IdName(idAttr));
            if (fragments == null) throw new InflateException($"<fragment {className}> needs a FragmentActivity or fragment host");
            var fragment = (Fragment)Activator.CreateInstance(type);
            var view = fragments.AddFromLayout(fragment, id, (string)e.Attribute(A + "tag"), parent) ?? new FrameLayout(context);
            if (view.Id == -1 && id != 0) view.Id = id;
            if (view.Parent != null) view.Parent.RemoveView(view);
            return view;
        }

        private static string IdName(string attr) => attr.Substring(attr.IndexOf('/') + 1);

        /// <summary>Sets what the XML gives: id, text, hint, visibility, enabled, checked, images, lines.</summary>
        private static void Apply(View view, XElement e)
        {
            // Other attributes, such as styles, sizes, margins and layout_ parameters, are not
            // read and have no effect here, unlike Android.
            string Attr(string n) => (string)e.Attribute(A + n);
            var id = Attr("id");
            if (id != null) view.Id = ResTable.Id("id", IdName(id));
            switch (Attr("visibility"))
            {
                case "gone": view.Visibility = ViewStates.Gone; break;
                case "invisible": view.Visibility = ViewStates.Invisible; break;
            }
            if (Attr("enabled") == "false") view.Enabled = false;
            if (Attr("contentDescription") is string cd) view.ContentDescription = Text(cd);
            if (Attr("background") is string bg && bg.StartsWith("@", StringComparison.Ordinal)) view.Background = new Drawable { Name = IdName(bg) };
            if (view is TextView tv)
            {
                if (Attr("maxLength") is string ml && int.TryParse(ml, out var max)) tv.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(max) });
                if (Attr("text") is string text) tv.Text = Text(text);
                if (Attr("hint") is string hint) tv.Hint = Text(hint);
                if (int.TryParse(Attr("maxLines") ?? Attr("lines"), out var lines)) tv.SetMaxLines(lines);
                if (Attr("singleLine") == "true") tv.SetSingleLine();
                switch (Attr("imeOptions"))
                {
                    case "actionGo": tv.ImeOptions = ImeAction.Go; break;
                    case "actionNext": tv.ImeOptions = ImeAction.Next; break;
                    case "actionSearch": tv.ImeOptions = ImeAction.Search; break;
                    case "actionSend": tv.ImeOptions = ImeAction.Send; break;
                }
            }
            if (view is CompoundButton cb && Attr("checked") == "true") cb.Checked = true;
            if (view is ImageView iv && (Attr("src") ?? (string)e.Attributes().FirstOrDefault(a => a.Name.LocalName == "srcCompat")) is string src)
                iv.SetImageDrawable(new Drawable { Name = IdName(src) });
        }

        private static string Text(string raw)
        {
            var s = ResTable.Resolve(raw) ?? "";
            if (s.Length > 1 && s[0] == '"' && s[s.Length - 1] == '"') s = s.Substring(1, s.Length - 2);
            return s.Replace("\\n", "\n").Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\@", "@");
        }

        private static Type ViewType(string tag, XElement e)
        {
            var t = Types.GetOrAdd(tag, n => FindType(n, typeof(View)));
            if (t != null) return t;
            if (Types.TryAdd("?" + tag, null)) Console.Error.WriteLine($"Android stand-in: no view class for <{tag}>; using a plain view");
            if (e.HasElements) return typeof(FrameLayout);
            return e.Attribute(A + "text") != null ? typeof(TextView) : typeof(View);
        }

        /// <summary>
        /// Library views become simpler ones here, for instance a CheckBox becomes a CompoundButton
        /// and a ConstraintLayout becomes a RelativeLayout. So the inflated object is not of the
        /// class named in the XML, unlike Android.
        /// </summary>
        private static readonly Dictionary<string, Type> Known = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase)
        {
            ["CheckBox"] = typeof(CompoundButton), ["RadioButton"] = typeof(CompoundButton), ["ToggleButton"] = typeof(CompoundButton),
            ["SwitchCompat"] = typeof(Switch), ["SwitchMaterial"] = typeof(Switch), ["MaterialButton"] = typeof(Button),
            ["AppCompatButton"] = typeof(Button), ["AppCompatTextView"] = typeof(TextView), ["AppCompatEditText"] = typeof(EditText),
            ["TextInputEditText"] = typeof(EditText), ["AppCompatImageView"] = typeof(ImageView), ["AppCompatImageButton"] = typeof(ImageButton),
            ["FloatingActionButton"] = typeof(ImageButton), ["NestedScrollView"] = typeof(ScrollView), ["HorizontalScrollView"] = typeof(ScrollView),
            ["CardView"] = typeof(FrameLayout), ["MaterialCardView"] = typeof(FrameLayout), ["ConstraintLayout"] = typeof(RelativeLayout),
            ["CoordinatorLayout"] = typeof(FrameLayout), ["AppBarLayout"] = typeof(LinearLayout), ["TextInputLayout"] = typeof(LinearLayout),
            ["GridLayout"] = typeof(LinearLayout), ["TableLayout"] = typeof(LinearLayout), ["TableRow"] = typeof(LinearLayout),
            ["RadioGroup"] = typeof(LinearLayout), ["Space"] = typeof(View), ["ViewStub"] = typeof(View),
        };

        /// <summary>The loaded class named by a layout element or android:name, deriving from baseType.</summary>
        public static Type FindType(string name, Type baseType)
        {
            var simple = name.Substring(name.LastIndexOf('.') + 1);
            if (!name.Contains('.'))
            {
                foreach (var ns in new[] { "Android.Widget.", "Android.Views.", "Android.Webkit." })
                    if (typeof(View).Assembly.GetType(ns + name) is Type t && baseType.IsAssignableFrom(t)) return t;
                if (Known.TryGetValue(name, out var k)) return k;
            }
            var candidates = new List<string> { name };
            foreach (var prefix in new[] { "com.", "io.", "org." })
                if (name.StartsWith(prefix, StringComparison.Ordinal)) candidates.Add(name.Substring(prefix.Length));
            var all = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(SafeTypes)
                .Where(t => baseType.IsAssignableFrom(t) && !t.IsAbstract).ToList();
            foreach (var c in candidates)
                if (all.FirstOrDefault(t => string.Equals(t.FullName?.Replace('+', '.'), c, StringComparison.OrdinalIgnoreCase)) is Type exact) return exact;
            // Same class name: the one whose namespace shares most parts with the element's package.
            var package = new HashSet<string>(name.ToLowerInvariant().Split('.'));
            var bySimple = all.Where(t => t.Name == simple)
                .GroupBy(t => (t.Namespace ?? "").ToLowerInvariant().Split('.').Count(package.Contains))
                .OrderByDescending(g => g.Key).FirstOrDefault()?.ToList();
            if (bySimple?.Count == 1) return bySimple[0];
            if (name.Contains('.') && Known.TryGetValue(simple, out var known) && baseType.IsAssignableFrom(known)) return known;
            return null;
        }

        private static IEnumerable<Type> SafeTypes(Assembly a)
        {
            try { return a.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        private sealed class XmlAttributeSet : Java.Lang.Object, IAttributeSet
        {
        }
    }

    internal sealed class InflateException : Exception
    {
        public InflateException(string message, Exception inner = null) : base(message, inner) { }
    }
}
