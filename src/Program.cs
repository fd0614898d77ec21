/*
 * Converts public key files between two binary layouts, chosen by a flag passed to Main. Each
 * converter reads the whole input with a BinaryReader and checks the byte counts it got before it
 * creates the output, so a parse failure leaves no output file. Both layouts start with a one-byte
 * length followed by byte strings, and the exponent is fixed at 3.
 */
using System;
using System.Linq;
using System.IO;

namespace pubconvert
{
    class Program
    {
        static void PrintUsage()
        {
            Console.WriteLine("usage: pubconvert [-tostep|-hm] <file_in> <file_out>");
            Console.WriteLine("-tostep: Converts file_in from SmartDeck public key format to StepXpress format");
            Console.WriteLine("-hm:     Converts file_in from a .mhm file to SmartDeck public key format");
        }

        /// <summary>
        /// Input is a length byte n, then an n-byte modulus and an n-byte exponent. Output is a
        /// zero byte, the length byte and the modulus; the exponent is only checked and is not
        /// written.
        /// </summary>
        static void ConvertToStep(String fileIn, String fileOut)
        {
            byte modLength = 0;
            byte[] modulus = null;
            byte[] exponent = null;
            byte exp = 0;

            try
            {
                using FileStream file_in = new FileStream(fileIn, FileMode.Open);
                BinaryReader reader = new BinaryReader(file_in);
            
                modLength = reader.ReadByte();
                // ReadBytes returns fewer bytes at end of file without throwing, so a short file
                // gives a shorter array, refused below.
                modulus = reader.ReadBytes(modLength);
                exponent = reader.ReadBytes(modLength);
                file_in.Close();
                // A short modulus read leaves nothing for the exponent, so this one check also
                // catches a truncated modulus, except when the length byte is zero.
                if (exponent.Length != modLength) throw new EndOfStreamException();
            }
            catch
            {
                Console.WriteLine("Failed to parse input file");
                return;
            }

            // The exponent must be the value 3 spread over n bytes with the low byte last. For n =
            // 3, {0,0,3} passes while {0,3,0} fails at i = 1. A zero length skips the loop and
            // passes.
            for (int i = 0; i < modLength; i++)
            {
                if ((i < (modLength-1)) && exponent[i] != 0)
                {
                    Console.WriteLine("Unsupported exponent value. Value must be 3");
                    return;
                }
                else if (i==(modLength-1) && exponent[i] != 3)
                {
                    Console.WriteLine("Unsupported exponent value. Value must be 3");
                    return;
                }
            }

            try
            {
                FileStream file_out = new FileStream(fileOut, FileMode.Create);
                BinaryWriter writer = new BinaryWriter(file_out);

                // exp is never assigned after its declaration, so the first output byte is always
                // zero.
                writer.Write(exp);
                writer.Write(modLength);
                writer.Write(modulus);
                file_out.Close();
            }
            catch
            {
                Console.WriteLine("Failed to write output file");
                return;
            }
        }

        /// <summary>
        /// Output is the length byte, the modulus, an exponent of the same length holding 3, and
        /// then zero padding.
        /// </summary>
        static void ConvertHMToSmart(String fileIn, String fileOut)
        {
            // open mhm file
            byte length = 0;
            byte[] modulus = null;
            byte[] exponent = null;
            byte padding = 0;

            try
            {
                using FileStream file_in = new FileStream(fileIn, FileMode.Open);
                BinaryReader reader = new BinaryReader(file_in);

                // Skips a 24-byte header. If the file ends inside it, the following ReadByte
                // throws and the catch reports a parse failure.
                reader.ReadBytes(4 * 5 + 4);
                length = reader.ReadByte();
                modulus = reader.ReadBytes(length);
                file_in.Close();
                if (modulus.Length != length) throw new EndOfStreamException();
            }
            catch
            {
                Console.WriteLine("Failed to parse input file");
                return;
            }

            try
            {
                using FileStream file_out = new FileStream(fileOut, FileMode.Create);
                BinaryWriter writer = new BinaryWriter(file_out);
                // write length and modulus
                writer.Write(length);
                writer.Write(modulus);
                exponent = new byte[length];
                for (int i = 0; i < length - 1; i++ )
                {
                    exponent[i] = 0;
                }
                // With a length of zero this index is -1 and throws. The catch then reports a
                // write failure after the output file has already been created.
                exponent[length - 1] = 3;
                // write exponent
                writer.Write(exponent);
                // Padding count is length*3.5 rounded down; for length
                // 128 this writes 448 zero bytes, for length 3 it writes 10.
                for (int i = 1; i <= length * 3.5; i++)
                {
                    // write padding
                    writer.Write(padding);
                }
                file_out.Close();
            }
            catch
            {
                Console.WriteLine("Failed to write output file");
            }
        }

        static void Main(string[] args)
        {
            // Three arguments are needed: a flag, the input path and the output path. An unknown
            // flag also ends at the usage text.
            if (args.Count() != 3)
            {
                PrintUsage();
                return;
            }

            if (args[0] == "-tostep")
            {
                ConvertToStep(args[1], args[2]);
            }
            else if (args[0] == "-hm")
            {
                ConvertHMToSmart(args[1], args[2]);
            }
            else
            {
                PrintUsage();
            }
        }
    }
}
