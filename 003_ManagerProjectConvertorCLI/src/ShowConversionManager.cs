/*
 * Collects conversion options, checks that the required file names are present and copies the
 * options onto a ShowConvertor before calling Convert. Log events from the convertor are echoed to
 * the console only while Verbose is set.
 */
using System;
using MShowConvertor;
namespace ManagerProjectConvertorCLI
{
    class ShowConversionManager
    {
        ShowConvertor convertor = new ShowConvertor();
        public string InputFileName { get; set; }
        public string OutputFileName { get; set; }
        public Boolean ConvertInPlace { get; set; }
        public Boolean CheckHeader { get; set; }
        public Boolean Verbose { get; set; }

        public ShowConversionManager()
        {
            convertor.CheckHeader = false;
            convertor.ConvertInPlace = false;
            Verbose = false;
            // The handler reads Verbose on every event, so setting Verbose after construction
            // still takes effect.
            convertor.eventLog += Convertor_eventLog;
        }
        private void Convertor_eventLog(string txt)
        {
            if (Verbose)
            {
                Console.WriteLine(txt + Environment.NewLine);
            }
        }
        public void RunConversion()
        {
            if (String.IsNullOrEmpty(InputFileName))
            {
                throw new Exception("Invalid or missing input file");
            }

            // An output name is required only when not converting in place; with ConvertInPlace
            // set, OutputFileName may stay null and is still passed on.
            if (string.IsNullOrEmpty(OutputFileName) && !ConvertInPlace)
            {
                throw new Exception("Invalid or missing output file name");
            }

            // Options reach the convertor only here, so the values set before this call are the
            // ones used.
            convertor.CheckHeader = CheckHeader;
            convertor.ConvertInPlace = ConvertInPlace;
            convertor.InputFileName = InputFileName;
            convertor.OutputFileName = OutputFileName;
            convertor.Convert();
        }

    }
}
