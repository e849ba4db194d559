/*
 * Checks that Resources.SetDe turns the engine's messages into German. It snapshots every public
 * static string field of Resources that is neither const nor readonly, by reflection. The finally
 * block writes those values back, so later tests get the English texts even if an assertion fails.
 * The non-parallel collection keeps other tests from running while the texts are German.
 */
using System.Linq;
using System.Reflection;
using Mathematics;
using Xunit;

[CollectionDefinition(nameof(GermanTests), DisableParallelization = true)]
public class GermanCollection { }

// SetDe changes the engine's static messages: this runs alone and puts the English ones back.
[Collection(nameof(GermanTests))]
public class GermanTests
{
    [Fact]
    public void GermanMessages()
    {
        FieldInfo[] messages = typeof(Resources).GetFields(BindingFlags.Public | BindingFlags.Static)
            .Where(field => field.FieldType == typeof(string) && !field.IsLiteral && !field.IsInitOnly).ToArray();
        object[] english = messages.Select(field => field.GetValue(null)).ToArray();
        try
        {
            Resources.SetDe();
            Calculator calculator = new Calculator();
            calculator.CalculateSimplified(calculator.CreateCalculationTree("7/(2-2)"));
            Error error = Assert.Single(calculator.Errors.ErrorsToList());
            Assert.Equal("Division durch Null", error.Text);
            // ToErrorString joins the error type, name, position and text with commas, and the
            // type is translated as well.
            Assert.Equal("Mathematik Fehler, /, 1, Division durch Null", error.ToErrorString());
        }
        finally
        {
            for (int i = 0; i < messages.Length; i++)
            {
                messages[i].SetValue(null, english[i]);
            }
        }
    }
}
