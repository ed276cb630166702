using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("LX500_StatusMon.Tests")]
