// Stand-in for the Part Designer application, which the program starts to make custom parts: it says it started, with its arguments, and ends.
using System;

namespace PartDesigner
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.WriteLine("PartDesigner: started " + string.Join(" ", args));
            return 0;
        }
    }
}
