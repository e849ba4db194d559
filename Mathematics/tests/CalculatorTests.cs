/*
 * Checks the calculator end to end. Every test builds a fresh Calculator, parses a term in the
 * editor's notation into a calculation tree, simplifies it, and compares the output string or the
 * reported errors. Run sets the options before the tree is built and calculated. Calc also
 * requires an empty error list, and Errors returns that list whole. By default, variables are
 * calculated, angles are in radians and output is in base 10. The last test runs a calculation on
 * a background thread and stops it with CancelCalculation.
 */
using System.Collections.Generic;
using System.Threading;
using Mathematics;
using Xunit;

public class CalculatorTests
{
    // Calculates as MainPage's '=' key does.
    static Calculator Run(string term, out Tree result, bool calculateVariables = true,
        AngleMeasure angleMeasure = AngleMeasure.Radian, int outputValueBase = 10)
    {
        Calculator calculator = new Calculator();
        calculator.CalculateVariables = calculateVariables;
        calculator.AngleMeasure = angleMeasure;
        calculator.OutputValueBase = outputValueBase;
        result = calculator.CalculateSimplified(calculator.CreateCalculationTree(term));
        return calculator;
    }

    static string Calc(string term, bool calculateVariables = true,
        AngleMeasure angleMeasure = AngleMeasure.Radian, int outputValueBase = 10)
    {
        Calculator calculator = Run(term, out Tree result, calculateVariables, angleMeasure, outputValueBase);
        // ToList includes warnings too, as ErrorRules shows, so a term that only warns fails here;
        // such terms go through Run instead.
        Assert.Empty(calculator.Errors.ToList());
        return calculator.CreateTermString(result, OutputType.String);
    }

    static List<Error> Errors(string term)
    {
        // Returns errors and warnings together, with errors sorted before warnings.
        return Run(term, out _).Errors.ToList();
    }

    [Fact]
    public void CalculatesATerm()
    {
        // 2·9 − 2 + 6/4 − 0.5 + 2·π·0 + e^0
        Assert.Equal("18", Calc("2(1+2)^2-{[8]√[3]}+{[3!]/[4]}-50%+2π0+e{<_>^[0]}"));
        // The degree sign in the term converts 30 even though Run sets radians, so the result is
        // 0.5.
        Assert.Equal("0.5", Calc("{sin[30°]}"));
    }

    [Fact]
    public void PriorityAssociativityAndImpliedMultiplication()
    {
        Assert.Equal("7", Calc("1+2*3"));
        Assert.Equal("2", Calc("8/2/2"));
        // Powers group to the right: 2^(3^2) = 2^9 = 512, not (2^3)^2 = 64.
        Assert.Equal("512", Calc("2^3^2"));
        // The power binds tighter than the leading minus: -(2^2) = -4.
        Assert.Equal("-4", Calc("-2^2"));
        // 3! = 6, and the number before the bracket multiplies it: 2·6 + 2·7 = 26.
        Assert.Equal("26", Calc("2*3!+2(3+4)"));
        Assert.Equal("6.28318530718", Calc("2π"));
        Assert.Equal("14", Calc("(3+4)2"));
    }

    [Fact]
    public void ReportsAnErrorWithNameTextAndPosition()
    {
        Error error = Assert.Single(Errors("7/(2-2)"));
        Assert.Equal(ErrorType.MathError, error.Type);
        Assert.Equal("/", error.Name);
        // Positions count from 0, and index 1 is the '/' in "7/(2-2)".
        Assert.Equal(1, error.Position);
        Assert.Equal("division by zero", error.Text);
    }

    [Fact]
    public void ErrorRules()
    {
        // A missing operand is placed where it is missing, right after its operator.
        Error missing = Assert.Single(Errors("1+2+"));
        // The term is 4 characters long, so position 4 is just past the trailing '+' at index 3.
        Assert.Equal((ErrorType.SyntaxError, "+", 4), (missing.Type, missing.Name, missing.Position));
        Assert.Equal("invalid character", Assert.Single(Errors("2$")).Text);

        // Infinity or NaN is a math error.
        Assert.Equal("result is infinity or not a number (NaN)", Assert.Single(Errors("{ln[0]}")).Text);

        // Warnings alone leave a result; errors come before warnings; MainPage lists only errors.
        Calculator warned = Run("(1+2", out Tree result);
        // The unclosed bracket only warns, so the result 3 is still produced.
        Assert.Equal("3", warned.CreateTermString(result, OutputType.String));
        Assert.False(warned.Errors.HasErrors);
        Assert.Empty(warned.Errors.ErrorsToList());

        Calculator both = Run("1.2.3+(4/0", out _);
        List<Error> all = both.Errors.ToList();
        Assert.Equal(new[] { ErrorType.MathError, ErrorType.SyntaxWarning, ErrorType.SyntaxWarning }, all.ConvertAll(e => e.Type));
        // The division by zero sorts first although both warning causes come before it; index 8 is
        // the '/' in "1.2.3+(4/0".
        Assert.Equal(8, all[0].Position);
        Assert.Equal("several decimal separators", all[1].Text);
        Assert.Equal("missing right brackets", all[2].Text);
        // ErrorsToList drops both warnings and keeps only the math error.
        Assert.Single(both.Errors.ErrorsToList());

        // A new term clears the errors of the last one.
        Calculator calculator = Run("7/0", out _);
        calculator.CalculateSimplified(calculator.CreateCalculationTree("1"));
        Assert.Equal(0, calculator.Errors.Count);
    }

    [Fact]
    public void DerivesSymbolicallyInSeveralVariables()
    {
        // d[f][x] differentiates f by x and keeps y as a constant factor.
        Assert.Equal("3*x^2*y", Calc("{d[x{<_>^[3]}*y][x]}"));
        Assert.Equal("2*x*y", Calc("{d[x*y{<_>^[2]}][y]}"));
        Assert.Equal("cos(x)", Calc("{d[{sin[x]}][x]}"));
    }

    [Fact]
    public void IntegratesDefinitely()
    {
        // id, Simpson's ids and the analytic ida
        Assert.Equal("9", Calc("{id[x{<_>^[2]}][0][3]<_>}x"));
        Assert.Equal("2", Calc("{ids[{sin[x]}][0][π]<_>}x"));
        // ∫₀^π x·sin(x) dx = π, printed to six decimals.
        Assert.Equal("3.141593", Calc("{ida[x*{sin[x]}][0][π]<_>}x"));
        // A wide interval still meets the tolerance: arctan(1000).
        Assert.Equal("1.569796", Calc("{id[{[1]/[1+x{<_>^[2]}]}][0][1000]<_>}x"));
        // An inner integral gives its variable back to the outer one: ∫₀² 0.5·x dx.
        Assert.Equal("1", Calc("{id[{id[x][0][1]<_>}x*x][0][2]<_>}x"));
    }

    [Fact]
    public void SimplifiesFreeVariables()
    {
        Assert.Equal("5*x", Calc("2*x+3*x", calculateVariables: false));
        Assert.Equal("b", Calc("a+b-a", calculateVariables: false));
        Assert.Equal("x^2", Calc("x*x", calculateVariables: false));
        // Constants are kept as names only when variables are not calculated.
        Assert.Equal("e+x+π", Calc("e+π+x", calculateVariables: false));
        // With variables calculated, e+π is summed to 5.85987448205, and the free x is written
        // first.
        Assert.Equal("x+5.85987448205", Calc("e+π+x"));
    }

    [Fact]
    public void GcdLcmPrimeFactorsAndAbs()
    {
        Assert.Equal("6", Calc("{gcd[12][18]}"));
        Assert.Equal("12", Calc("{lcm[4][6]}"));
        // fact writes the prime factorization with powers: 360 = 2³·3²·5.
        Assert.Equal("2^3*3^2*5", Calc("{fact[360]}"));
        // A negative number gets a leading -1 factor.
        Assert.Equal("-1*2^2*3", Calc("{fact[-12]}"));
        Assert.Equal("3.5", Calc("{abs[-3.5]}"));
        Assert.Equal("integer argument expected", Assert.Single(Errors("{fact[2.5]}")).Text);
    }

    [Fact]
    public void Logarithms()
    {
        // The second argument is the base: log₂8 = 3; in the function form, a ';' separates the
        // arguments.
        Assert.Equal("3", Calc("{log[8][2]}"));
        Assert.Equal("2", Calc("log(100;10)"));
        Assert.Equal("1", Calc("{ln[e]}"));
    }

    [Fact]
    public void TrigonometryInThreeAngleMeasures()
    {
        Assert.Equal("1", Calc("{sin[{[π]/[2]}]}", angleMeasure: AngleMeasure.Radian));
        Assert.Equal("1", Calc("{sin[90]}", angleMeasure: AngleMeasure.Degree));
        // 90 degrees and 100 gradians are both a right angle, so all three give 1.
        Assert.Equal("1", Calc("{sin[100]}", angleMeasure: AngleMeasure.Gradian));
        // The inverse answers in the chosen measure.
        Assert.Equal("90", Calc("{asin[1]}", angleMeasure: AngleMeasure.Degree));
        Assert.Equal("100", Calc("{asin[1]}", angleMeasure: AngleMeasure.Gradian));
    }

    [Fact]
    public void BodyMassIndex()
    {
        // 81 / 1.8² = 81 / 3.24 = 25, so height comes first and mass second.
        Assert.Equal("25", Calc("{bmi[1.8][81]}"));
    }

    [Fact]
    public void NumberBases()
    {
        // Input with a base suffix; '=Hex', '=Oct', '=Bin' give the result with its suffix.
        Assert.Equal("255", Calc("FF#16"));
        // 255 = 15·16 + 15, written with its base suffix.
        Assert.Equal("FF#16", Calc("255", outputValueBase: 16));
        // 0.5 = 1/2, which is 0.1 in binary.
        Assert.Equal("0.1#2", Calc("0.5", outputValueBase: 2));
        Assert.Equal("number contains invalid digit", Assert.Single(Errors("12#2")).Text);
        // A '#' with no base gives the same message as a digit outside the base.
        Assert.Equal("number contains invalid digit", Assert.Single(Errors("12#")).Text);
    }

    [Fact]
    public void OutputStrings()
    {
        Calculator calculator = Run("x{<_>^[2]}+{sin[x]}", out Tree result, calculateVariables: false);
        // Terms are reordered: sin(x) comes before x^2 although it was typed after it.
        Assert.Equal("sin(x)+x^2", calculator.CreateTermString(result, OutputType.String));
        Assert.Equal("{sin[x]}+x{<_>^[2]}", calculator.CreateTermString(result, OutputType.String2D));
        Assert.Equal(@"\!\(Sin[x]+\(x\)\^\(2\)\)", calculator.CreateTermString(result, OutputType.Mathematica));

        // MainPage moves a result into the input in the editor's notation, which reads it back.
        string moved = calculator.CreateTermString(result, OutputType.String2DWithVariables);
        // Unlike String2D, this form wraps each variable in braces, as {x}.
        Assert.Equal("{sin[{x}]}+{x}{<_>^[2]}", moved);
        Editor editor = new Editor();
        editor.Insert(moved);
        Assert.Equal("sin(x)+x^2", Calc(editor.Term, calculateVariables: false));
    }

    [Fact]
    public void LongCalculationsAskForAThreadAndStopOnCancel()
    {
        Calculator quick = new Calculator();
        quick.CreateCalculationTree("{gcd[4][6]}");
        // A short gcd leaves UseNewThread false; an integral, or factoring a large number, sets it
        // after CreateCalculationTree.
        Assert.False(quick.UseNewThread);
        quick.CreateCalculationTree("{id[x][0][1]<_>}x");
        Assert.True(quick.UseNewThread);

        Calculator calculator = new Calculator();
        Tree tree = calculator.CreateCalculationTree("{fact[999999937]}");
        Assert.True(calculator.UseNewThread);
        // The flag only tells the caller to use a thread. A background thread keeps the test
        // process from hanging if it never ends.
        Thread thread = new Thread(() => calculator.CalculateSimplified(tree)) { IsBackground = true };
        thread.Start();
        Thread.Sleep(300);
        // The factorization is still running after 300 ms, so cancelling is what ends it.
        Assert.True(thread.IsAlive);
        calculator.CancelCalculation = true;
        // CancelCalculation, set from this thread, must end CalculateSimplified within three
        // seconds.
        Assert.True(thread.Join(3000));
    }
}
