// Calculates one term in the editor's notation as the phone app's '=' key does, and prints the
// result or the errors.
using System;
using Mathematics;

Calculator calculator = new Calculator();
calculator.CalculateVariables = true;

Tree tree = calculator.CalculateSimplified(calculator.CreateCalculationTree(args.Length > 0 ? args[0] : ""));
var errors = calculator.Errors.ErrorsToList();

if (errors.Count == 0)
{
    Console.WriteLine(calculator.CreateTermString(tree, OutputType.String));
}
foreach (Error error in errors)
{
    Console.WriteLine($"{error.Name} → {error.Text} ({error.Position})");
}
