// Working replacement of the library's REST server (not its code). Its routes come with the
// server issue.
using System;

namespace LibraryServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Console.WriteLine("The library server's routes are not written yet.");
        }
    }
}
