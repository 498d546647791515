/*
 * Runs the converter's compiled entry point in-process, with real command-line arguments against
 * files in a per-test temporary folder, and reads back what it prints and writes. Each test builds
 * one small project document from a version string. That document puts the name Showmaster in
 * attributes on several element kinds. The tests then check that such a project is renamed to
 * Manager, that a 7.0 project produces no output file, that progress text follows -v, and that bad
 * arguments print errors. Run swaps the process-wide console writer, so its restore step matters
 * to every test that follows.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace ManagerProjectConvertorCLI.Tests
{
    /// <summary>
    /// Runs the console program's entry point as a user would, on project files written here.
    /// </summary>
    public class ConvertorCommandLineTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own uniquely named
        /// folder.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory("convertor").FullName;

        public void Dispose()
        {
            // The recursive delete also removes any files the program wrote into the folder.
            Directory.Delete(folder, true);
        }

        private static string Project(string version)
        {
            // Showmaster appears both as whole names and as dotted prefixes. This lets the tests
            // check each renamed location separately, and the version string lets one test choose
            // the unchanged path.
            return "<Project ProductVersion=\"" + version + "\">" +
                "<Devices><Device Name=\"Showmaster\"><Variables><Var Name=\"Showmaster.Level\"/></Variables>" +
                "<DeviceData><Variables><Var Name=\"Showmaster.Data\"/></Variables></DeviceData></Device>" +
                "<Device Name=\"Dimmer\" ModuleName=\"X.mxm6\"/></Devices>" +
                "<Tasks><Task><Expression Text=\"Showmaster.Start\"/>" +
                "<Cue Action=\"Showmaster.Go\"><Ref Type=\"Device\" Name=\"Showmaster\"/></Cue></Task></Tasks>" +
                "<CuesLibrary><Cue Description=\"Showmaster.Lib\"/></CuesLibrary></Project>";
        }

        private static string Run(params string[] args)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // Invoke wraps any exception from the entry point in a TargetInvocationException,
                // so a crash fails the test rather than being printed.
                Assembly.Load("ManagerProjectConvertorCLI").EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                // Restoring in finally keeps a throwing run from leaving later tests writing into
                // this capture.
                Console.SetOut(console);
            }
            return output.ToString();
        }

        /// <summary>
        /// Every call writes the same in.xml, replacing the previous input.
        /// </summary>
        private string WriteInput(string xml)
        {
            string input = Path.Combine(folder, "in.xml");
            File.WriteAllText(input, xml);
            return input;
        }

        [Fact]
        public void ConvertsOldProjectToOutputFile()
        {
            string output = Path.Combine(folder, "out.xml");

            Assert.Equal("Success", Run("-i", WriteInput(Project("6.2")), "-o", output).Trim());

            XElement doc = XElement.Load(output);
            // Both variables are expected in document order, including the one nested under
            // DeviceData.
            Assert.Equal(new[] { "Manager.Level", "Manager.Data" }, doc.Descendants("Var").Select(v => v.Attribute("Name").Value));
            Assert.Equal(new[] { "Manager", "Dimmer" }, doc.Descendants("Device").Select(d => d.Attribute("Name").Value));
            // The module name is expected to lose its trailing 6, so X.mxm6 becomes X.mxm.
            Assert.Equal("X.mxm", doc.Descendants("Device").Last().Attribute("ModuleName").Value);
            Assert.Equal("Manager.Start", doc.Descendants("Expression").Single().Attribute("Text").Value);
            Assert.Equal("Manager.Go", doc.Descendants("Cue").First().Attribute("Action").Value);
            Assert.Equal("Manager", doc.Descendants("Ref").Single().Attribute("Name").Value);
            Assert.Equal("Manager.Lib", doc.Descendants("Cue").Last().Attribute("Description").Value);
        }

        [Fact]
        public void KeepsBinaryHeaderWhenConvertingInPlace()
        {
            // The cast wraps past 255, so the header repeats the byte values 0 to 255 and is not
            // valid text.
            byte[] header = Enumerable.Range(0, 1104).Select(i => (byte)i).ToArray();
            string input = Path.Combine(folder, "in.mngProj6");
            File.WriteAllBytes(input, header.Concat(Encoding.UTF8.GetBytes(Project("6.2"))).ToArray());

            Assert.Equal("Success", Run("-i", input, "-h", "-r").Trim());

            byte[] written = File.ReadAllBytes(input);
            Assert.Equal(header, written.Take(1104));
            // Only the bytes after the header are parsed as XML, so any change to the header's
            // length would break this load.
            XElement doc = XElement.Load(new MemoryStream(written, 1104, written.Length - 1104));
            Assert.Equal("Manager", doc.Descendants("Device").First().Attribute("Name").Value);
        }

        [Fact]
        public void LeavesCurrentProjectUnwritten()
        {
            string output = Path.Combine(folder, "out.xml");

            Assert.Equal("Success", Run("-i", WriteInput(Project("7.0")), "-o", output).Trim());

            // No file at the output path is the expected result for a 7.0 project, even though
            // Success is still printed.
            Assert.False(File.Exists(output));
        }

        [Fact]
        public void PrintsProgressOnlyWhenVerbose()
        {
            string verbose = Run("-v", "-i", WriteInput(Project("6.2")), "-o", Path.Combine(folder, "out.xml"));
            string quiet = Run("-i", WriteInput(Project("6.2")), "-o", Path.Combine(folder, "quiet.xml"));

            Assert.Contains("Changing Root Device Name", verbose);
            Assert.Contains("Changing Variable Names in Cues Library", verbose);
            Assert.DoesNotContain("Changing", quiet);
        }

        [Theory]
        [InlineData("Error: Invalid Parameter", "-o")]
        [InlineData("Invalid or missing input file", "-o", "out.xml")]
        [InlineData("Invalid or missing output file name", "-i", "in.xml")]
        public void ReportsMistakes(string expected, params string[] args)
        {
            string printed = Run(args);

            Assert.StartsWith("Error: ", printed);
            Assert.Contains(expected, printed);
        }
    }
}
