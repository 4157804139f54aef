using System.Runtime.CompilerServices;

// the response holders are internal: the client that reads them is the example
[assembly: InternalsVisibleTo("RestApiExample")]
