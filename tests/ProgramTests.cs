/*
 * Checks the converter end to end by invoking its entry point with command-line arguments,
 * capturing what it prints and inspecting the files it writes. Write places input bytes in a
 * temporary directory, Run executes the program and returns its console text, and each test
 * compares that text and the output bytes with fixed expectations; a successful run prints
 * nothing.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace pubconvert.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets its own fresh
        /// directory.
        /// </summary>
        readonly string dir = Directory.CreateTempSubdirectory("pubconvert").FullName;

        // Runs the program through its own entry point and returns what it printed.
        static string Run(params string[] args)
        {
            var output = new StringWriter();
            var saved = Console.Out;
            Console.SetOut(output);
            try
            {
                // The arguments array is wrapped as the single element of the parameter array, so
                // it reaches the entry point as one string[] argument.
                Assembly.Load("pubconvert").EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                // Restoring in finally keeps a throwing entry point from leaving the console
                // redirected for later tests.
                Console.SetOut(saved);
            }
            return output.ToString();
        }

        string Write(string name, byte[] bytes)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        [Fact]
        public void WrongCallsPrintUsage()
        {
            // The trailing empty element makes the expected text end with a newline.
            string usage = string.Join(Environment.NewLine,
                "usage: pubconvert [-tostep|-hm] <file_in> <file_out>",
                "-tostep: Converts file_in from SmartDeck public key format to StepXpress format",
                "-hm:     Converts file_in from a .mhm file to SmartDeck public key format", "");
            Assert.Equal(usage, Run());
            Assert.Equal(usage, Run("-x", "a", "b"));
        }

        [Fact]
        public void ToStepWritesZeroLengthAndModulus()
        {
            string input = Write("key.pub", new byte[] { 3, 1, 2, 3, 0, 0, 3 });
            string output = Path.Combine(dir, "key.step");
            Assert.Equal("", Run("-tostep", input, output));
            Assert.Equal(new byte[] { 0, 3, 1, 2, 3 }, File.ReadAllBytes(output));
            string truncated = Write("short.pub", new byte[] { 3, 1, 2, 3, 0, 0 });
            // This input is one byte shorter than the accepted one and is reported as a parse
            // failure.
            Assert.Equal("Failed to parse input file" + Environment.NewLine, Run("-tostep", truncated, output));
        }

        [Fact]
        public void HmWritesSmartDeckKey()
        {
            string input = Write("key.mhm", new byte[24].Concat(new byte[] { 3, 1, 2, 3 }).ToArray());
            string output = Path.Combine(dir, "key.pub");
            Assert.Equal("", Run("-hm", input, output));
            // The expected file is the four input bytes after the 24-byte prefix, then 0, 0, 3,
            // then ten zero bytes: seventeen bytes.
            var expected = new byte[] { 3, 1, 2, 3, 0, 0, 3 }.Concat(new byte[10]);
            Assert.Equal(expected, File.ReadAllBytes(output));
        }

        [Theory]
        [InlineData(1, 3)]
        [InlineData(0, 2)]
        public void ToStepRejectsExponentOtherThanThree(byte first, byte last)
        {
            string input = Write("key.pub", new byte[] { 2, 1, 2, first, last });
            string output = Path.Combine(dir, "key.step");
            Assert.Equal("Unsupported exponent value. Value must be 3" + Environment.NewLine,
                Run("-tostep", input, output));
            // A rejected input must leave no output file behind.
            Assert.False(File.Exists(output));
        }

        [Theory]
        [InlineData("-tostep")]
        [InlineData("-hm")]
        public void MissingInputFailsToParse(string mode)
        {
            Assert.Equal("Failed to parse input file" + Environment.NewLine,
                Run(mode, Path.Combine(dir, "none"), Path.Combine(dir, "out")));
        }

        [Fact]
        public void HmWithZeroLengthFailsToWrite()
        {
            string input = Write("key.mhm", new byte[25]);
            Assert.Equal("Failed to write output file" + Environment.NewLine,
                Run("-hm", input, Path.Combine(dir, "key.pub")));
        }
    }
}
