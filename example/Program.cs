//Plays the part of Civil 3D: loads the subassembly library, creates the class by name and calls it
using System.Reflection;

namespace Example
{
    class Program
    {
        static void Main()
        {
            Assembly library = Assembly.Load("Subassembly");
            // The tests expect one output line per name, invoked in this order on the one
            // instance, with no arguments.
            object subassembly = library.CreateInstance("Subassembly.RStO12_Tafel_2_Zeile_1_2_V2020");
            foreach (string method in new[] { "Draw", "GetLogicalNames", "GetInputParameters", "GetOutputParameters" })
                subassembly.GetType().GetMethod(method).Invoke(subassembly, null);
        }
    }
}
