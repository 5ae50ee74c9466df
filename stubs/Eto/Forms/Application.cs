// Stand-in for Eto.Forms.Application (Eto): the one application of the process, which lists the open windows.

using System.Collections.Generic;

namespace Eto.Forms
{
    public class Application
    {
        internal readonly List<Window> _Windows = new List<Window>();

        private Application()
        {
        }

        public static Application Instance { get; } = new Application();

        public IEnumerable<Window> Windows => _Windows.AsReadOnly();
    }
}
