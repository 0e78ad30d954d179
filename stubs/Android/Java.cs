// Stand-in for the Java bindings of Mono.Android (Java.Lang.Object, Java.Lang.Class,
// Java.Lang.ICharSequence, Java.IO.File, Java.Util.Regex) and Android.Runtime: plain .NET objects,
// no JVM behind them.
using System;
using Android.Runtime;

namespace Java.Lang
{
    /// <summary>Base of every bound type; Dispose does nothing but call Dispose(bool).</summary>
    public class Object : IDisposable
    {
        public Object() { }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }
    }

    public class Class : Object
    {
        private Class(Type type) { Type = type; }
        internal Type Type { get; }
        public string Name => Type.FullName;
        public static Class FromType(Type type) => new Class(type);
    }

    public interface ICharSequence
    {
        string ToString();
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        private readonly string _path;

        public File(string path) { _path = path; }
        public File(File parent, string child) { _path = System.IO.Path.Combine(parent._path, child); }

        public string AbsolutePath => System.IO.Path.GetFullPath(_path);
        public string Path => _path;
        public bool Exists() => System.IO.File.Exists(_path) || System.IO.Directory.Exists(_path);
        /// <summary>
        /// SetReadable changes no permission in this stub and returns only whether the path exists,
        /// whereas Java's File.setReadable changes the read permission and reports whether that
        /// worked.
        /// </summary>
        public bool SetReadable(bool readable) => Exists();
        public override string ToString() => _path;
    }
}

namespace Java.Util.Regex
{
    public sealed class Pattern : Java.Lang.Object
    {
        internal readonly System.Text.RegularExpressions.Regex Regex;
        /// <summary>
        /// The pattern text is compiled as a .NET regular expression, not with Java's regex syntax.
        /// </summary>
        internal Pattern(string pattern) { Regex = new System.Text.RegularExpressions.Regex(pattern); }
        public Matcher Matcher(string input) => new Matcher(this, input);
    }

    public sealed class Matcher : Java.Lang.Object
    {
        private readonly Pattern _pattern;
        private readonly string _input;
        internal Matcher(Pattern pattern, string input) { _pattern = pattern; _input = input ?? ""; }

        /// <summary>Whole-input match, as java.util.regex.Matcher.matches().</summary>
        public bool Matches()
        {
            var m = _pattern.Regex.Match(_input);
            while (m.Success)
            {
                if (m.Index == 0 && m.Length == _input.Length) return true;
                m = m.NextMatch();
            }
            return new System.Text.RegularExpressions.Regex("^(?:" + _pattern.Regex + ")$").IsMatch(_input);
        }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0 }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception e) { Exception = e; }
        public Exception Exception { get; }
    }

    public static class AndroidEnvironment
    {
        /// <summary>Raised for an exception that escapes main-thread work.</summary>
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        internal static void Raise(Exception e)
        {
            try { UnhandledExceptionRaiser?.Invoke(null, new RaiseThrowableEventArgs(e)); }
            catch (Exception inner) { Console.Error.WriteLine("UnhandledExceptionRaiser handler failed: " + inner); }
        }
    }

    public static class ResourceIdManager
    {
        /// <summary>Library resource ids are read as they are; nothing to update.</summary>
        public static void UpdateIdValues() { }
    }
}
