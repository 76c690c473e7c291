// Stand-in for the maker's native geometry library (assembly attributes): not the maker's code, written from the callers.
using System.Runtime.CompilerServices;

// The proxies of part 017 (BrareRioGeometry) reach the entry points and handles as the SWIG layer does.
[assembly: InternalsVisibleTo("BrareRioGeometry")]
