//Stand-in for the proxy template that Civil 3D ships: each call writes a line naming itself and the values filled in
using System;

namespace Autodesk.SubassemblyComposer.CivilRuntime
{
    public class %SubassemblyClassName_Proxy%
    {
        public void Draw()
        {
            Write("Draw");
        }

        public void GetLogicalNames()
        {
            Write("GetLogicalNames");
        }

        public void GetInputParameters()
        {
            Write("GetInputParameters");
        }

        public void GetOutputParameters()
        {
            Write("GetOutputParameters");
        }

        static void Write(string call)
        {
            Console.WriteLine(call + ": %SubassemblyClassName_Proxy% %XamlFileName_Proxy% %Version_Proxy%");
        }
    }
}
