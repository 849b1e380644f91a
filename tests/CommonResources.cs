using CalraVia.Core.Logging;

namespace CalraVia.TelveRix
{
    // Test-side CommonResources: the real one opens a WPF window; XMLComponent needs the logger only.
    public sealed class CommonResources
    {
        public static readonly CommonResources Instance = new CommonResources();
        public Logger logger = new Logger();
    }
}
