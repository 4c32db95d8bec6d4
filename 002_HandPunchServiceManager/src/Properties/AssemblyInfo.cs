using System.Runtime.CompilerServices;

// The tests reach the internal model classes (LicenseLimit, CSV, Settings).
[assembly: InternalsVisibleTo("HandPunch.Tests")]
