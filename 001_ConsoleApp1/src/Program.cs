/*
 * Replaces the embedded RIFF audio clips inside a container file with files from a local wems
 * folder, writing the result to a copy of the file with a _patched suffix. Main takes the source
 * path from the first argument or from a prompt, copies it, and scans the copy for every RIFF
 * signature and for one HIRC signature. These offsets form a sorted list of slot boundaries. Each
 * slot is then overwritten in order with the matching file, and zero padding fills it up to the
 * next boundary. FindByteSequence does the scanning, ContainsIllegalCharacters screens paths, and
 * -nowait removes the keypress pauses and makes the program quit instead of prompting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;

namespace ConsoleApp1
{
    class Program
    {
        static void Main(string[] args)
        {
            bool overrideWait = false;
            // Scanning starts at index 1 because args[0] is treated as the file path, so -nowait
            // given as the first argument is not seen as the flag.
            for (int i = 1; i < args.Length; i++)
            {
                if (args[i] == "-nowait")
                {
                    overrideWait = true;
                }
            }
            var assembly = Assembly.GetExecutingAssembly();
            // Each logo line is printed after a run of dots drawn in black (ESC[30m), and the
            // colour is then switched to blue (ESC[34m) for the logo text.
            using (Stream stream = assembly.GetManifestResourceStream("basicWEMreplacer.logo.txt"))
            using (StreamReader sr = new StreamReader(stream))
            {
                string line;

                Console.WriteLine("\n\n\n");

                while ((line = sr.ReadLine()) != null)
                {
                    Console.WriteLine("\u001b[30m..................................................\u001b[34m" + line);
                }

            }

            // ESC[26A moves the cursor up 26 lines, so the title is written over the area where
            // the logo was just printed.
            Console.WriteLine("\u001b[26A\u001b[34mVery epic .wem replacer (add -nowait to remove pauses)\u001b[37m");

            if (!Directory.Exists("./wems/"))
            {
                Console.WriteLine("\u001b[31mMissing 'wems' folder!");
                Directory.CreateDirectory("./wems/");
                Console.WriteLine("\u001b[35mIt's been created for you but you must put the correct amount of wem files in it.\u001b[37m");
                if (!overrideWait)
                {
                    Console.ReadKey(true);
                }
                Environment.Exit(0);
            }

            string file = null;

            bool validArgument = false;
            if (args.Length > 0)
            {
                // The first argument counts only if it names an existing file and has none of the
                // characters from Path.GetInvalidPathChars.
                if (File.Exists(args[0]) && !ContainsIllegalCharacters(args[0])) //If valid
                {
                    validArgument = true;
                }
            }
            if (validArgument) //If program ran from cmd with variable. MUST be valid.
            {
                file = args[0];
            }
            else //If ran independently
            {
                // With -nowait and no valid argument, the program quits rather than prompting.
                if (overrideWait)
                {
                    Environment.Exit(0);
                }
                long attempt = 1;
                // file starts as null and File.Exists(null) is false, so the prompt runs at least
                // once and repeats until an existing path is given or exit is typed.
                while (!File.Exists(file))
                {
                    if (attempt > 1)
                    {
                        if (attempt > 9)
                        {
                            Console.WriteLine("Enter file (" + attempt + ", are you an idiot?):");
                        }
                        else
                        {
                            Console.WriteLine("Enter file (attempt " + attempt + "):");
                        }
                    }
                    else
                    {
                        Console.WriteLine("Enter file:");
                    }

                    string ufile = Console.ReadLine();
                    if (ufile == "exit")
                    {
                        Environment.Exit(0);
                    }
                    if (ContainsIllegalCharacters(ufile))
                    {
                        Console.WriteLine("\u001b[31mInput contains illegal characters!\u001b[37m");
                    }
                    else
                    {
                        // A rooted path is used as typed, and a relative one is resolved against
                        // the current working directory.
                        if (Path.IsPathRooted(ufile))
                        {
                            file = ufile;
                        }
                        else
                        {
                            file = Path.Combine(Directory.GetCurrentDirectory(), ufile);
                        }

                        if (!File.Exists(file))
                        {
                            Console.WriteLine("\u001b[31mFile doesn't exist!\u001b[37m");
                        }
                    }
                    attempt += 1;
                } //while end
            }








            // All writes go to the copy and the source is only read; any earlier _patched copy is
            // deleted and replaced.
            string outFile = file + "_patched"; //File to edit
            if (File.Exists(outFile)) //Remove old
            {
                File.Delete(outFile);
            }
            File.Copy(file, outFile); //Create copy

            byte[] wemHeader = new byte[] { (byte)'R', (byte)'I', (byte)'F', (byte)'F' }; //All wems start with RIFF
            byte[] hircHeader = new byte[] { (byte)'H', (byte)'I', (byte)'R', (byte)'C' };

            using (FileStream filestream = new FileStream(outFile, FileMode.Open, FileAccess.ReadWrite))
            {

                //Find indexes for each wem id
                List<long> originalWems = new List<long>();
                long search = -1;
                // The search starts at offset -1, which matches stream position 0, and yields -1
                // if there is no HIRC; the seek afterwards sends the RIFF scan back to the start.
                long hircOffset = FindByteSequence(filestream, hircHeader, -1);
                filestream.Seek(0, SeekOrigin.Begin);
                int hircIndex = -1;
                do
                {
                    search = FindByteSequence(filestream, wemHeader, search);
                    if (hircIndex == -1)
                    {
                        // The HIRC offset is slotted into the list in ascending order as an extra
                        // boundary, so the clip just before it ends at HIRC. Example: RIFF at 10
                        // and 50, HIRC at 80, RIFF at 120 gives [10, 50, 80, 120] and
                        // hircIndex 2.
                        if (search > hircOffset)
                        {
                            hircIndex = originalWems.Count;
                            originalWems.Add(hircOffset);
                        }
                    }
                    if (search >= 0) //If found
                    {
                        originalWems.Add(search);
                        // After a match the stream sits 4 bytes past search, while
                        // FindByteSequence counts from startOffset + 1, so adding 3 keeps them
                        // aligned. A RIFF at 10 leaves the position at 14, the next call starts
                        // counting at 13, and reading byte 14 makes the offset 14.
                        search += 3;
                    }
                }
                while (search >= 0);
                filestream.Seek(0, SeekOrigin.Begin);
                // If no RIFF lies after HIRC, the HIRC offset becomes the last boundary, so the
                // final clip ends there.
                if (hircIndex < 0)
                {
                    hircIndex = originalWems.Count;
                    originalWems.Add(hircOffset);
                }


                // The list always holds the HIRC entry, so fewer than two entries means no RIFF
                // was found.
                if (originalWems.Count < 2)
                {
                    Console.WriteLine("\u001b[31mAint no wems in here mate\u001b[37m");
                    if (!overrideWait)
                    {
                        Console.ReadKey(true);
                    }
                    Environment.Exit(0);
                }
                if (!Directory.Exists("./wems/"))
                {
                    Console.WriteLine("\u001b[31mWems vanished o_o\u001b[37m");
                    if (!overrideWait)
                    {
                        Console.ReadKey(true);
                    }
                    Environment.Exit(0);
                }
                string[] wems = Directory.GetFiles("./wems/");
                // This ordinal, case-insensitive order decides which file goes to which clip, so
                // 10.wem sorts before 2.wem.
                Array.Sort(wems, StringComparer.OrdinalIgnoreCase);
                // One file is needed per RIFF, which is every entry except HIRC; [10, 50, 80, 120]
                // needs three files.
                if (wems.Length != originalWems.Count - 1)
                {
                    Console.Error.WriteLine("\u001b[31mWrong file count in /wems/ - instead of " + (originalWems.Count - 1) + ", there are " + wems.Length + "!");
                    Console.WriteLine("\u001b[35mThe tool replaces all at once in order, so use the original wem files to fill gaps.\u001b[37m");
                    if (!overrideWait)
                    {
                        Console.ReadKey(true);
                    }
                    Environment.Exit(0);
                }
                Console.WriteLine("\u001b[34m'< num' refers to # of bytes shorter than dest.\u001b[37m");

                // A zero-filled buffer whose leading part pads each slot from the end of the new
                // data to the next boundary.
                byte[] bitFiller = new byte[originalWems[originalWems.Count - 1] - originalWems[0]];
                int replacementIteration = 0;
                // The copy has the same length as the source, so the source length marks the end
                // of the last slot.
                long fileLength = new FileInfo(file).Length;
                for (int i = 0; i < originalWems.Count - 1; i++)
                {
                    // replacementIteration equals i until the HIRC entry is reached, then runs one
                    // ahead so HIRC is never used as a slot start. With [10, 50, 80, 120],
                    // hircIndex 2 and a length of 200, i = 2 fills the slot 120 to 200.
                    if (i == hircIndex)
                    {
                        replacementIteration += 1;
                    }

                    // The i-th file in name order replaces the i-th clip.
                    byte[] newBytes = File.ReadAllBytes(wems[i]);
                    long nextWemStart;
                    // The slot for the last list entry runs to the end of the file; every other
                    // slot ends at the next entry.
                    if (replacementIteration + 1 > originalWems.Count - 1)
                    {
                        nextWemStart = fileLength;
                    }
                    else
                    {
                        nextWemStart = originalWems[replacementIteration + 1];
                    }
                    // An oversized file is skipped and the original clip stays; no slot is
                    // resized, so the later offsets remain valid.
                    if (newBytes.Length > nextWemStart - originalWems[replacementIteration])
                    {
                        Console.WriteLine("\u001b[35mSkipped: File " + (i+1) + " (" + Path.GetFileName(wems[i]) + ") is too large! (" + newBytes.Length + " > " + (nextWemStart - originalWems[replacementIteration]) + ")\u001b[37m");
                    }
                    else
                    {
                        filestream.Seek(originalWems[replacementIteration], SeekOrigin.Begin);
                        filestream.Write(newBytes, 0, newBytes.Length);
                        // Writes zeros up to the next boundary; 30 bytes in a 40-byte slot gives
                        // 10 zeros, reported as < 10.
                        filestream.Write(bitFiller, 0, (int)(nextWemStart - filestream.Position));
                        Console.WriteLine("File " + (i + 1) + " (" + Path.GetFileName(wems[i]) + ") < " + (nextWemStart - originalWems[replacementIteration] - newBytes.Length));
                    }

                    replacementIteration += 1;
                }
            }

            Console.WriteLine("\u001b[92mCompleted!\u001b[37m");
            if (!overrideWait)
            {
                Console.ReadKey(true);
            }

        }
        /// <summary>
        /// Reads forward from the current stream position and returns the absolute offset of the
        /// first match's first byte, or -1 at end of stream. This assumes the position equals
        /// startOffset + 1 on entry, and it leaves the stream just past the match.
        /// </summary>
        private static long FindByteSequence(Stream stream, byte[] sequence, long startOffset)
        {
            var currentIndex = 0;
            long offset = startOffset;

            int currentByte;
            while ((currentByte = stream.ReadByte()) >= 0)
            {
                offset += 1;
                if (currentByte == sequence[currentIndex])
                {
                    currentIndex += 1;
                    if (currentIndex == sequence.Length)
                    {
                        // offset is the position of the last matched byte, so subtracting length
                        // minus one gives the start.
                        return offset - sequence.Length + 1;
                    }
                }
                else
                {
                    // The byte that broke a partial match may start a new one.
                    currentIndex = currentByte == sequence[0] ? 1 : 0;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns true when the input holds any character from Path.GetInvalidPathChars; it
        /// screens both the argument and each typed path.
        /// </summary>
        public static bool ContainsIllegalCharacters(string userInput)

        {

            char[] illegalChars = Path.GetInvalidPathChars();

            return !(userInput.IndexOfAny(illegalChars) == -1);

        }



    }

}
