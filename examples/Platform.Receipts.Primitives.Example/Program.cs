// Reads an inline document from a JSON file, validates it and prints its Document.
using Newtonsoft.Json;
using Platform.Receipts.Primitives.Documents;

var inline = JsonConvert.DeserializeObject<InlineDocument>(File.ReadAllText(args[0]))
             ?? throw new FormatException($"{args[0]} holds no inline document.");

// Exits with 1 after printing each failed rule as property and message; only a valid document is
// converted and printed.
var result = new InlineDocument.Validator().Validate(inline);
if (!result.IsValid)
{
    foreach (var failure in result.Errors)
        Console.WriteLine($"{failure.PropertyName}: {failure.ErrorMessage}");
    return 1;
}

Console.WriteLine(JsonConvert.SerializeObject(inline.ToDocument(), Formatting.Indented));
return 0;
