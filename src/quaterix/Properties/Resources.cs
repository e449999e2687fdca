/*
 * The program's embedded resources: favicon.ico, a blank placeholder icon.
 */
using System.Drawing;

namespace quaterix.Properties
{
    internal static class Resources
    {
        internal static Icon favicon => new Icon(typeof(Resources).Assembly.GetManifestResourceStream("quaterix.Properties.favicon.ico"));
    }
}
