/*
 * Tests saving and loading the app's state in Data.dat, in the application's isolated user store.
 * Data.Load reads the file, and Save writes it. SavedBytes and WriteBytes read and replace the raw
 * bytes so tests can damage them. AssertDefaults holds the state a first start must have.
 */
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using Project;
using Xunit;

public class DataTests
{
    static readonly IsolatedStorageFile Store = IsolatedStorageFile.GetUserStoreForApplication();

    public DataTests()
    {
        // xUnit makes a new instance for each test, so every test starts without a saved file, as
        // on a first run.
        if (Store.FileExists("Data.dat"))
        {
            Store.DeleteFile("Data.dat");
        }
    }

    static byte[] SavedBytes()
    {
        using (var stream = Store.OpenFile("Data.dat", FileMode.Open))
        using (var memory = new MemoryStream())
        {
            stream.CopyTo(memory);
            return memory.ToArray();
        }
    }

    static void WriteBytes(byte[] bytes)
    {
        using (var stream = Store.OpenFile("Data.dat", FileMode.Create))
        {
            stream.Write(bytes, 0, bytes.Length);
        }
    }

    static void AssertDefaults(Data data)
    {
        // A first Load gives 1, and reloading a saved file in SaveAndLoadKeepTheState gives 2.
        Assert.Equal(1, data.ExecutionCounter);
        Assert.Equal(1, data.Zoom);
        Assert.Equal(300, data.SplitterY);
        Assert.Equal(0, data.ShiftKey.SwitchNumber);
        Assert.Equal(1, data.AngleMeasureKey.SwitchNumber);
        Assert.Equal("", data.InputTerm);
        Assert.Equal("4+3*2", data.Inputs[0]);
        Assert.Equal(3, data.Keyboards.Count);
        Assert.Equal("help", data.Keyboards[0][6].Name);
        Assert.Equal("review", data.Keyboards[1][6].Name);
    }

    [Fact]
    public void SaveAndLoadKeepTheState()
    {
        // A first start has the defaults; what is changed is saved and restored, one run more.
        Data data = Data.Load(300);
        AssertDefaults(data);

        data.Zoom = 1.5;
        data.SplitterY = 420.25;
        // Each Switch advances SwitchNumber by one: shift goes from 0 to 1, and angle measure from
        // 1 to 2.
        data.ShiftKey.Switch();
        data.AngleMeasureKey.Switch();
        data.CursorIndex = 3;
        data.InputTerm = "{[1]/[3]}+2";
        data.AddResult("7*6");
        data.Keyboards[2][10] = data.Keys["sin"];
        data.Save();

        Data loaded = Data.Load(300);
        Assert.Equal(2, loaded.ExecutionCounter);
        Assert.Equal(1.5, loaded.Zoom);
        Assert.Equal(420.25, loaded.SplitterY);
        Assert.Equal(1, loaded.ShiftKey.SwitchNumber);
        Assert.Equal(2, loaded.AngleMeasureKey.SwitchNumber);
        Assert.Equal(3, loaded.CursorIndex);
        Assert.Equal("{[1]/[3]}+2", loaded.InputTerm);
        Assert.Equal(data.Inputs, loaded.Inputs);
        Assert.Equal("7*6", loaded.Inputs[0]);
        // A keyboard slot is restored as the same Key object found in Keys.
        Assert.Same(loaded.Keys["sin"], loaded.Keyboards[2][10]);
        Assert.Equal("E", loaded.Keyboards[2][11].Name);
    }

    [Fact]
    public void AnotherVersionOrATruncatedFileGivesTheDefaults()
    {
        Data data = Data.Load(300);
        data.Zoom = 2;
        data.Save();
        byte[] bytes = SavedBytes();

        byte[] otherVersion = (byte[])bytes.Clone();
        int at = System.Text.Encoding.UTF8.GetString(otherVersion).IndexOf("1.1.0");
        // The saved bytes hold "1.1.0" as UTF-8 text. Changing its third character gives "1.0.0",
        // and Load falls back to the defaults.
        otherVersion[at + 2] = (byte)'0';
        WriteBytes(otherVersion);
        AssertDefaults(Data.Load(300));

        // Cutting the last three bytes makes a read run past the end; Load must return the
        // defaults instead of throwing.
        WriteBytes(bytes.Take(bytes.Length - 3).ToArray());
        AssertDefaults(Data.Load(300));
    }

    [Fact]
    public void AddResultKeepsTenDistinctEntriesNewestFirst()
    {
        Data data = new Data(300);
        for (int i = 0; i < 12; i++)
        {
            data.AddResult(i.ToString());
        }
        data.AddResult("5");
        data.AddResult("  ");
        data.AddResult(null);

        // Twelve adds keep the newest ten, 11 down to 2. Adding "5" again moves it to the front,
        // so 4 fills the gap. Blank and null entries are ignored.
        Assert.Equal(new[] { "5", "11", "10", "9", "8", "7", "6", "4", "3", "2" }, data.Inputs);
    }
}
