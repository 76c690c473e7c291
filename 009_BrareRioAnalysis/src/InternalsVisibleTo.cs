// The tests call the internal commands and factories of the analysis add-in directly.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("BrareRio.Tests")]
