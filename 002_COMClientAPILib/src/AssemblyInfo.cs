using System.Runtime.CompilerServices;

// The tests reach the internal event providers.
[assembly: InternalsVisibleTo("Tests")]
