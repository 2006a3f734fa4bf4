// Stand-in for Mono.Android's Java.* bindings (Java.Lang, Java.IO, Java.Net, Java.Interop): only what the app calls.
namespace Java.Lang
{
    public class Object
    {
        // The .NET value an implicit conversion wrapped, as Android wraps an array handed to Java.
        public object Instance { get; private set; }

        public static implicit operator Object(Object[] value) => value == null ? null : new Object { Instance = value };
    }
}

namespace Java.IO
{
    public class File(string path)
    {
        /// <summary>
        /// The path is kept as given, while Java resolves a relative path.
        /// </summary>
        public string AbsolutePath = path;
    }
}

namespace Java.Net
{
    // Nothing here is called; the class gives the app's `using Java.Net;` a namespace.
    public class URL
    {
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ExportAttribute : Attribute
    {
    }
}
