/*
 * Reads command-line switches into a ShowConversionManager, then runs the conversion and prints
 * either "Success" or an error line. Parsing stops at the first switch that lacks its value, and
 * Main then returns before any conversion is attempted.
 */
using System;

namespace ManagerProjectConvertorCLI
{
    class Program
    {
        /// <summary>
        /// Returns true when a parameter error was found, not on success. Unknown arguments are
        /// skipped silently, so a filename given without -i is ignored.
        /// </summary>
        private static bool ProcessCommandLine(string[] args, ShowConversionManager convertor)
        {
            bool paramErrFound = false;

            for(int i = 0; i < args.Length && !paramErrFound; i++)
            {
                string s = args[i];
                if ((string.Compare(s, "-i") == 0) || (string.Compare(s, "-I") == 0))
                {
                    // The pre-increment takes the next argument as this switch's value. For
                    // example, "-i a.txt -v" sets InputFileName to "a.txt" and the loop resumes at
                    // "-v". A trailing "-i" sets the error flag instead.
                    if (++i < args.Length)
                    {
                        convertor.InputFileName = args[i];
                    }
                    else
                    {
                        paramErrFound = true;
                    }
                }
                else if ((string.Compare(s, "-o") == 0) || (string.Compare(s, "-O") == 0))
                {
                    if (++i < args.Length)
                    {
                        convertor.OutputFileName = args[i];
                    }
                    else
                    {
                        paramErrFound = true;
                    }
                }
                else if ((string.Compare(s, "-h") == 0) || (string.Compare(s, "-H") == 0))
                {
                    convertor.CheckHeader = true;
                }
                else if ((string.Compare(s, "-r") == 0) || (string.Compare(s, "-R") == 0))
                {
                    convertor.ConvertInPlace = true;
                }
                else if ((string.Compare(s, "-v") == 0) || (string.Compare(s, "-V") == 0))
                {
                    convertor.Verbose = true;
                }

            }
            return paramErrFound;

        }
        static void Main(string[] args)
        {
            ShowConversionManager convertor = new ShowConversionManager();

            if (ProcessCommandLine(args, convertor))
            {
                Console.WriteLine("Error: Invalid Parameter");
                return;
            }
            
            // A missing input or output name shows up here as an exception from RunConversion,
            // printed in full, including its stack trace, by ToString.
            try
            {
                convertor.RunConversion();
                Console.WriteLine("Success");
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Error: {0}", ex.ToString()));
            }
            
        }
    }
}
