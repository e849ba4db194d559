using Mathematics;
using Xunit;

public class EditorTests
{
    // Keys as Data defines them: a drawing key's term goes through InsertDrawing, '|' marks the cursor.
    const string Fraction = "{[|]/[]}";
    const string Power = "°{<_>^[|]}";
    const string Root = "{[$°]√[|]}";

    static string Show(Editor editor)
    {
        return editor.Term.Insert(editor.CursorIndex, "|");
    }

    [Fact]
    public void EditsTheInput()
    {
        // Typing 1 + fraction 2/3, then a power with its placeholder, then deleting and clearing.
        Editor editor = new Editor();
        editor.Insert("1+");
        editor.InsertDrawing(Fraction);
        Assert.Equal("1+{[|]/[]}", Show(editor));
        Assert.Equal("1+{[□]/[□]}¤", editor.GetTermWithPlaceholders());
        editor.Insert("2");
        editor.MoveRight();
        editor.Insert("3");
        editor.MoveRight();
        Assert.Equal("1+{[2]/[3]}|", Show(editor));

        editor.InsertDrawing(Power);
        Assert.Equal("1+{[2]/[3]}{<_>^[|]}", Show(editor));
        Assert.Equal("1+{[2]/[3]}¤{<_>^[□]}¤", editor.GetTermWithPlaceholders());
        editor.Delete();
        Assert.Equal("1+{[2]/[3]}|", Show(editor));
        editor.MoveLeft();
        editor.Delete();
        Assert.Equal("1+{[2]/[|]}", Show(editor));

        editor.Clear();
        Assert.Equal("|", Show(editor));

        // The root key takes the number before the cursor as its radicand.
        editor.Insert("8");
        editor.InsertDrawing(Root);
        editor.Insert("3");
        Assert.Equal("{[8]√[3|]}", Show(editor));
    }

    [Fact]
    public void BaseKeysAndTheCursorAroundSuffixesAndStructures()
    {
        Editor editor = new Editor();
        editor.Insert("2+F");
        editor.SetBase(16);
        Assert.Equal("2+F|#16", Show(editor));
        // Before the suffix is the number's end: at the end of the term, right stays there.
        editor.Insert("F");
        editor.MoveRight();
        Assert.Equal("2+FF|#16", Show(editor));
        editor.SetBase(2);
        Assert.Equal("2+FF|#2", Show(editor));
        editor.SetBase(10);
        Assert.Equal("2+FF|", Show(editor));
        // A key typed before a suffix goes after it.
        editor.SetBase(8);
        editor.Insert("*");
        Assert.Equal("2+FF#8*|", Show(editor));
        // Left and right again step over the suffix, right up to the end of the term.
        editor.MoveLeft();
        Assert.Equal("2+FF|#8*", Show(editor));
        editor.MoveRight();
        Assert.Equal("2+FF#8*|", Show(editor));

        // The cursor steps over a structure's brackets as one unit.
        editor.Clear();
        editor.Insert("x+");
        editor.InsertDrawing(Fraction);
        editor.Insert("y");
        editor.MoveLeft();
        editor.MoveLeft();
        Assert.Equal("x+|{[y]/[]}", Show(editor));
        editor.MoveRight();
        Assert.Equal("x+{[|y]/[]}", Show(editor));
        editor.MoveRight();
        editor.MoveRight();
        Assert.Equal("x+{[y]/[|]}", Show(editor));

        // Delete at a bracket of a filled structure steps over it instead of breaking it.
        editor.Delete();
        Assert.Equal("x+{[y|]/[]}", Show(editor));
    }

    static TextSize Measure(string text, FontSize fontSize)
    {
        return fontSize == FontSize.Small ? new TextSize(text.Length * 6, 9) : new TextSize(text.Length * 10, 15);
    }

    [Fact]
    public void LaysOutAFormulaAndPlacesTheCursorOnATap()
    {
        // As MainPage draws its input: fraction parts in the small font, and a tap on a part
        // puts the cursor there.
        Calculator calculator = new Calculator();
        calculator.MeasureText = Measure;
        Editor editor = new Editor();
        editor.Insert("1+");
        editor.InsertDrawing(Fraction);
        editor.Insert("2");
        editor.MoveRight();
        editor.Insert("3");

        Tree tree = calculator.CreateDrawingTree(editor.GetTermWithPlaceholders());
        calculator.Draw(tree, FontSize.Medium, editor.CursorIndex);
        Assert.Equal(42, tree.Drawing.Width);
        Assert.Equal(22, tree.Drawing.Height);

        editor.SetCursorIndexOnPosition(calculator, Measure, 38, 5);
        Assert.Equal("1+{[2|]/[3]}", Show(editor));
        editor.SetCursorIndexOnPosition(calculator, Measure, 38, 20);
        Assert.Equal("1+{[2]/[3|]}", Show(editor));
        editor.SetCursorIndexOnPosition(calculator, Measure, 12, 10);
        Assert.Equal("1|+{[2]/[3]}", Show(editor));

        // The brackets around the cursor bound the part drawn white.
        tree = calculator.CreateDrawingTree("(1+(2+3)*4)");
        calculator.Draw(tree, FontSize.Medium, 5);
        Assert.Equal((3, 7), (calculator.CursorLeftBracket, calculator.CursorRightBracket));
        calculator.Draw(tree, FontSize.Medium, 9);
        Assert.Equal((0, 10), (calculator.CursorLeftBracket, calculator.CursorRightBracket));
    }
}
