// Stand-in machinery: the host (stubs/AndroidHost) and the tests drive the device through internals.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("AndroidHost")]
[assembly: InternalsVisibleTo("WorkfloPlus.Tests")]
