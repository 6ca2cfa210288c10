/*
 * Each test installs the catalog tool's built files into a fresh temporary folder and runs it
 * there as its own process, with that folder as the working folder. It then checks the files the
 * tool writes beside itself and the text it prints. Only the catalog file, placed beside the
 * program before the run, differs between tests. Runs that pass typed input go through Runner
 * under a terminal.
 */
using System.IO;
using Xunit;

// The catalog tool (002_part): it reads its catalog and writes its output beside the program.
public class CatalogToolTests
{
    const string Program = "mktCatalog";

    [Fact]
    public void ConvertsADroppedCsvIntoOldNewLines()
    {
        string app = Runner.Install(Program);
        File.WriteAllText(Path.Combine(app, "catalog.txt"), "a/x.bin|b/y.bin\n");
        string csv = Path.Combine(app, "mods.csv");
        // The test expects each row to become "first|fourth" using file names only: p/old1.bin and
        // z/new1.bin give old1.bin|new1.bin. The fifth field, extra, is ignored, and the result
        // goes to mods_new.csv.
        File.WriteAllText(csv, "p/old1.bin,x,y,z/new1.bin\nold2.bin,1,2,new2.bin,extra\n");

        string output = Runner.Run(app, Program, app, csv + " -nowait");

        Assert.Equal(new[] { "old1.bin|new1.bin", "old2.bin|new2.bin" }, File.ReadAllLines(Path.Combine(app, "mods_new.csv")));
        Assert.Contains("finished", output);
    }

    [Fact]
    public void CopiesAModFolderUnderTheOriginalNames()
    {
        string app = Runner.Install(Program);
        // The three lines cover a pipe line with a middle field, a comma line, and a line whose
        // new name absent.uasset is not in the mod, so only two files are expected.
        File.WriteAllText(Path.Combine(app, "catalog.csv"),
            "game/orig1.uasset|x|mods/new1.uasset\ngame/orig2.uasset,mods/new2.uasset\ngame/orig3.uasset|absent.uasset\n");
        // The mod sits outside the app folder, so the mymodnew output in the app folder can only
        // come from the tool.
        string mod = Path.Combine(Directory.CreateTempSubdirectory("mod").FullName, "mymod");
        Directory.CreateDirectory(Path.Combine(mod, "sub"));
        File.WriteAllText(Path.Combine(mod, "sub", "new1.uasset"), "from subfolder");
        // new1.uasset exists both at the top and in sub, and the top copy is expected to win,
        // while new2.uasset is found only by searching sub.
        File.WriteAllText(Path.Combine(mod, "new1.uasset"), "from top");
        File.WriteAllText(Path.Combine(mod, "sub", "new2.uasset"), "second");

        string output = Runner.Run(app, Program, app, mod + " -nowait");

        string copied = Path.Combine(app, "mymodnew");
        Assert.Equal("from top", File.ReadAllText(Path.Combine(copied, "orig1.uasset")));
        Assert.Equal("second", File.ReadAllText(Path.Combine(copied, "orig2.uasset")));
        Assert.Equal(2, Directory.GetFiles(copied).Length);
        Assert.Contains("copied new1.uasset as orig1.uasset", output);
    }

    [Fact]
    public void TurnsATypedLineIntoUtf16Bytes()
    {
        string app = Runner.Install(Program);
        File.WriteAllText(Path.Combine(app, "catalog.txt"), "a|b\n");

        // With no arguments, Hi is typed and then x. In UTF-16 little-endian each character takes
        // two bytes, so H (0x48) and i (0x69) each print followed by 00.
        string output = Runner.Run(app, Program, app, "", "Hi\nx");

        Assert.Contains("48-00-69-00", output);
    }

    [Fact]
    public void SaysWhenNoCatalogIsBesideTheProgram()
    {
        string app = Runner.Install(Program);

        // No catalog file was written into this install, so the tool can only report that it is
        // missing.
        string output = Runner.Run(app, Program, app, "-nowait", "x");

        Assert.Contains("No catalog.csv file found", output);
    }
}
