using System.Runtime.CompilerServices;

// The tests call the internal commands and helpers of this assembly.
[assembly: InternalsVisibleTo("BrareRio.Tests")]
