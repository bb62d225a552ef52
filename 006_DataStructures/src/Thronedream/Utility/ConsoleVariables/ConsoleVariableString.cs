/*
 * Text is stored as given; subclasses must pass the name and default through this constructor.
 */
namespace Telmetra.Thronedream.Utility.ConsoleVariables;

public abstract class ConsoleVariableString : ConsoleVariable<string>
{
    protected ConsoleVariableString(string name, string defaultValue) : base(name, defaultValue) { }

    protected override string Parse(string text) => text;
}
