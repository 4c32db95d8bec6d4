/*
 * Writes the second command-line argument to the file named by the first, replacing any existing
 * contents, and reports the outcome as the exit code.
 */
using System;
using System.IO;

namespace ConnectionStringSaver
{
    class Program
    {      
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                // Fewer than two arguments means nothing is written.
                return -2;
            }

            try
            {
                string file = args[0];
                string csString = args[1];

                File.WriteAllText(file, csString);

                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                
                // Any write failure returns -1, after printing its message.
                return -1;
            }
        }
    }
}
