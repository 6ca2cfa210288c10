/*
 * Builds small sound banks and working folders and runs the .wem replacer on them as a separate
 * process. The working folder is the temporary folder, and the program comes from the test's own
 * output folder. Each bank is a chain of sections, and its DATA section holds RIFF clips back to
 * back. The tests expect each clip to be overwritten by the matching file from wems/, taken in
 * name order. A shorter file is padded with zeros to the clip's length, so the result,
 * bank.bnk_patched, has the original layout. Bad input is expected to stop the run or skip a clip
 * with a message.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

// The .wem replacer (001_ConsoleApp1), run in a fresh working folder holding bank.bnk and wems/.
public class WemReplacerTests
{
    const string Program = "basicWEMreplacer";

    /// <summary>
    /// Example: tag DATA with a 90-byte body gives 4 tag bytes, 4 length bytes in BitConverter's
    /// byte order, then the body, 98 bytes in all.
    /// </summary>
    static byte[] Section(string tag, byte[] body) =>
        Encoding.ASCII.GetBytes(tag).Concat(BitConverter.GetBytes(body.Length)).Concat(body).ToArray();

    // A bank of sections BKHD, DIDX, DATA holding the clips, then HIRC.
    static byte[] Bank(params byte[][] clips) =>
        Section("BKHD", new byte[8]).Concat(Section("DIDX", new byte[24]))
            .Concat(Section("DATA", clips.SelectMany(c => c).ToArray()))
            .Concat(Section("HIRC", new byte[] { 1, 2, 3, 4, 5, 6 })).ToArray();

    /// <summary>
    /// Clip(0x11, 30) is "RIFF" followed by 26 bytes of 0x11, 30 bytes in all; length must be at
    /// least 4.
    /// </summary>
    static byte[] Clip(byte fill, int length) =>
        Encoding.ASCII.GetBytes("RIFF").Concat(Enumerable.Repeat(fill, length - 4)).ToArray();

    /// <summary>
    /// ZeroFilled(a, 30) with a 10-byte a gives a followed by 20 zeros, the expected content of a
    /// 30-byte slot.
    /// </summary>
    static byte[] ZeroFilled(byte[] clip, int length) => clip.Concat(new byte[length - clip.Length]).ToArray();

    // A working folder with bank.bnk and, unless wems is null, wems/ holding the files in the order given.
    static string Work(byte[] bank, params (string Name, byte[] Data)[] wems)
    {
        string dir = Directory.CreateTempSubdirectory("bank").FullName;
        File.WriteAllBytes(Path.Combine(dir, "bank.bnk"), bank);
        if (wems != null)
        {
            Directory.CreateDirectory(Path.Combine(dir, "wems"));
            foreach (var wem in wems)
            {
                File.WriteAllBytes(Path.Combine(dir, "wems", wem.Name), wem.Data);
            }
        }
        return dir;
    }

    static string Run(string work, string args, string typed = null) =>
        Runner.Run(AppContext.BaseDirectory, Program, work, args, typed);

    [Fact]
    public void PatchesTheBankFromTheArgumentInNameOrder()
    {
        byte[] bank = Bank(Clip(0x11, 30), Clip(0x22, 40), Clip(0x33, 20));
        byte[] a = Clip(0xAA, 10), b = Clip(0xBB, 12), c = Clip(0xCC, 15);
        // The files are written as c, a, B. Ordinal order would give B, a, c, so expecting a, B, c
        // in the slots means names are compared ignoring case.
        string work = Work(bank, ("c.wem", c), ("a.wem", a), ("B.wem", b));

        string output = Run(work, "bank.bnk -nowait");

        Assert.Contains("Completed!", output);
        // The 30-, 40- and 20-byte slots keep their sizes, so the patched bank is as long as the
        // original.
        Assert.Equal(Bank(ZeroFilled(a, 30), ZeroFilled(b, 40), ZeroFilled(c, 20)), File.ReadAllBytes(Path.Combine(work, "bank.bnk_patched")));
        Assert.Equal(bank, File.ReadAllBytes(Path.Combine(work, "bank.bnk")));
    }

    [Fact]
    public void AsksForTheBankUntilItExists()
    {
        byte[] a = Clip(0xAA, 8), b = Clip(0xBB, 9);
        string work = Work(Bank(Clip(0x11, 30), Clip(0x22, 40)), ("2.wem", b), ("1.wem", a));

        // The first typed name does not exist, so the program asks again; the final x is an extra
        // keypress after the bank.bnk line.
        string output = Run(work, "", "missing.bnk\nbank.bnk\nx");

        Assert.Contains("File doesn't exist!", output);
        Assert.Contains("Enter file (attempt 2):", output);
        Assert.Equal(Bank(ZeroFilled(a, 30), ZeroFilled(b, 40)), File.ReadAllBytes(Path.Combine(work, "bank.bnk_patched")));
    }

    [Fact]
    public void StopsOrSkipsOnBadInput()
    {
        byte[] bank = Bank(Clip(0x11, 30), Clip(0x22, 40));

        // With no wems folder, the program is expected to report it and create the folder.
        string work = Work(bank, null);
        Assert.Contains("Missing 'wems' folder!", Run(work, "bank.bnk -nowait"));
        Assert.True(Directory.Exists(Path.Combine(work, "wems")));

        // Bank() has an empty DATA section, so there are no clips to replace.
        work = Work(Bank(), ("1.wem", Clip(0xAA, 8)));
        Assert.Contains("Aint no wems in here mate", Run(work, "bank.bnk -nowait"));

        work = Work(bank, ("1.wem", Clip(0xAA, 8)), ("2.wem", Clip(0xBB, 8)), ("3.wem", Clip(0xCC, 8)));
        Assert.Contains("Wrong file count", Run(work, "bank.bnk -nowait"));

        byte[] small = Clip(0xBB, 8);
        // The 31-byte file does not fit the 30-byte slot, so that slot keeps its original clip
        // while the second slot is still patched.
        work = Work(bank, ("1.wem", Clip(0xAA, 31)), ("2.wem", small));
        Assert.Contains("Skipped: File 1 (1.wem) is too large!", Run(work, "bank.bnk -nowait"));
        Assert.Equal(Bank(Clip(0x11, 30), ZeroFilled(small, 40)), File.ReadAllBytes(Path.Combine(work, "bank.bnk_patched")));
    }
}
