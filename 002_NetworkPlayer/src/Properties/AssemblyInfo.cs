using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("ZensaTra.Tests")]
