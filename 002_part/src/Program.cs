/*
 * Converts between a mod and the game's file catalog, in one of three modes picked from the
 * command-line arguments. With no existing path given, it reads one typed line and prints its
 * UTF-16 bytes as hex. With a dragged folder, it finds catalog lines whose last field's file name
 * matches a file in that folder and copies that file under the name from the line's first field.
 * With a dragged file, it turns comma lines into "old|new" file-name pairs and writes them to a
 * new file beside the executable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

class Program
{
    static void Main(string[] args)
    {
        // Waiting controls the logo and the key presses before exit; "-nowait" anywhere in the
        // arguments turns it off.
        bool isWaiting = true;
        //check for args
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "-nowait")
            {
                isWaiting = false;
            }
        }
        //Setup defaults
        string color = "\x1b[34m";
        var assembly = Assembly.GetExecutingAssembly();

        //Console logo drawing
        if (isWaiting)
        {
            // A cursor-up escape is put in front of the title so it is printed back up over the
            // logo area instead of below it.
            color = "\x1b[26A" + "\x1b[34m";
            // If this resource name matches no embedded resource, the stream is null and the
            // StreamReader constructor throws.
            using (Stream stream = assembly.GetManifestResourceStream("mktCatalog.logo.txt"))
            using (StreamReader reader = new StreamReader(stream))
            {
                string line;
                Console.WriteLine("\n\n\n");
                while ((line = reader.ReadLine()) != null)
                {
                    Console.WriteLine("\x1b[30m..................................................\x1b[34m" + line);
                }
            }
        }
        //Console print
        Console.WriteLine(color + "Very epic new thing\x1b[37m");
        Console.WriteLine("Time to do some cool stuff");
        Console.WriteLine();

        // The catalog is looked up in the executable's own folder, and all output is written
        // there.
        string local = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        string dragURI = null;
        bool acquiredOldFilesFromDrag = false;

        //check for dragged folder over exe
        for (int i = 0; i < args.Length; i++)
        {
            // The last argument that is an existing path wins; only a directory sets the folder
            // flag.
            if (File.Exists(args[i]))
            {
                dragURI = args[i];
            }
            if (Directory.Exists(args[i]))
            {
                dragURI = args[i];
                acquiredOldFilesFromDrag = true;
            }
        }

        //load in the default files
        string defaultCatalog = Path.Combine(local, "catalog.txt");
        // catalog.txt is preferred over catalog.csv; when neither exists, the message names
        // catalog.csv.
        if (!File.Exists(defaultCatalog))
        {
            defaultCatalog = Path.Combine(local, "catalog.csv");
            if (!File.Exists(defaultCatalog))
            {
                Console.WriteLine("No " + Path.GetFileName(defaultCatalog) + " file found");
                Console.WriteLine("Grab it from MKT Toolbox discord server, #datamining channel! https://discord.example/invite");
                Console.WriteLine("(ideally the same date of catalog as when you made your mod)");
                if (isWaiting)
                {
                    Console.ReadKey(true);
                }
                Environment.Exit(0);
            }
        }
        if (dragURI == null)
        {
            Console.WriteLine("Drag n drop yo mod folder\nOR type below to convert a line of text into bytes for strings.txt:");
            string result = Console.ReadLine();

            // Encoding.Unicode is UTF-16 little-endian, so typing "Hi" prints "48-00-69-00".
            var textBytes = Encoding.Unicode.GetBytes(result);
            Console.WriteLine(BitConverter.ToString(textBytes));

            Console.WriteLine("\nCopy that into your strings.txt! (Formatted as oldbytes > newbytes)\nPress any key to exit.");
            Console.ReadKey(true);
            Environment.Exit(0);
        } else if (!File.Exists(dragURI) && !Directory.Exists(dragURI))
        {
            Console.WriteLine("No " + Path.GetFileName(dragURI) + " file found");
            if (isWaiting)
            {
                Console.ReadKey(true);
            }
            Environment.Exit(0);
        }
        // Dragging "mods.csv" gives "mods_new.csv" in the executable's folder; only the file
        // branch writes it.
        string outFile = Path.Combine(local, Path.GetFileNameWithoutExtension(dragURI) + "_new" + Path.GetExtension(dragURI));
        List<string> filePaths = new List<string>();
        List<string> fileNames = new List<string>();

        if (acquiredOldFilesFromDrag)
        {
            // Only top-level files and files one directory below are gathered; with duplicate
            // names, IndexOf picks the first one added.
            string[] directories = Directory.GetDirectories(dragURI);
            foreach (var file in Directory.GetFiles(dragURI))
            {
                filePaths.Add(file);
                fileNames.Add(Path.GetFileName(file));
            }
            foreach (var directory in directories)
            {
                string[] files = Directory.GetFiles(directory);
                foreach (var file in files)
                {
                    filePaths.Add(file);
                    fileNames.Add(Path.GetFileName(file));
                }
            }

            string[] defaultCatalogFile = File.ReadAllLines(defaultCatalog);
            foreach (string line in defaultCatalogFile)
            {
                // Splitting on both '|' and ',' accepts either catalog format. For
                // "a/x.dat|b/y.dat", to is "y.dat" and from is "x.dat", so y.dat is copied as
                // x.dat.
                string[] lineSpace = line.Split(new[] { '|', ',' });
                string[] splitLoc = lineSpace[0].Split(new[] { '/' });
                string[] newLoc = lineSpace[lineSpace.Length - 1].Split(new[] { '/' });
                // File.Copy does not overwrite, so an existing target throws; the error is printed
                // and the next line is still processed.
                try
                {
                    string from = splitLoc[splitLoc.Length - 1];
                    string to = newLoc[newLoc.Length - 1];
                    if (fileNames.Contains(to))
                    {
                        // The output folder is the dragged folder's name with "new" appended
                        // directly, e.g. "mod" becomes "modnew".
                        Directory.CreateDirectory(Path.Combine(local, Path.GetFileName(dragURI) + "new"));
                        File.Copy(filePaths[fileNames.IndexOf(to)], Path.Combine(local, Path.GetFileName(dragURI) + "new", from));
                        Console.WriteLine("copied " + to + " as " + from);
                    }
                } catch (Exception E)
                {
                    Console.WriteLine(E.ToString());
                }
            }
        } else
        {
            string[] dragFile = File.ReadAllLines(dragURI);
            string[] toFile = new string[dragFile.Length];
            int i = 0;
            foreach (string line in dragFile)
            {
                string[] newLine = line.Split(new[] { ',' });
                // A blank line or one with fewer than four comma fields has no new name; skip it.
                if (newLine.Length < 4)
                {
                    continue;
                }
                // Only fields 0 and 3 are used, so "d/old.bin,a,b,e/new.bin" becomes
                // "old.bin|new.bin".
                string[] oldLoc = newLine[0].Split(new[] { '/' });
                string oldLocS = oldLoc[oldLoc.Length - 1];
                string[] newLoc = newLine[3].Split(new[] { '/' });
                string newLocS = newLoc[newLoc.Length - 1];
                toFile[i] = oldLocS + "|" + newLocS;
                Console.WriteLine(toFile[i]);
                i++;
            }
            // Take(i) writes only the filled entries, leaving out the null slots left by skipped
            // lines.
            File.WriteAllLines(outFile, toFile.Take(i));
            Console.WriteLine("finished");
        }
        if (isWaiting)
        {
            Console.ReadKey(true);
        }
    }
}
