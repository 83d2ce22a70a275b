// Stands in for Masa.Blazor: the value types the Watermark.Razor callers use.
using OneOf;

namespace Masa.Blazor
{
    /// <summary>A text or a whole number; an int put in comes back out through AsT1.</summary>
    public class StringNumber : OneOfBase<string, int>
    {
        public StringNumber(OneOf<string, int> value) : base(value)
        {
        }

        public static implicit operator StringNumber(string value) => new StringNumber(value);

        public static implicit operator StringNumber(int value) => new StringNumber(value);

        public override string ToString() => Match(s => s, i => i.ToString());
    }

    public class StringBoolean : OneOfBase<string, bool>
    {
        public StringBoolean(OneOf<string, bool> value) : base(value)
        {
        }

        public static implicit operator StringBoolean(bool value) => new StringBoolean(value);

        public override string ToString() => Match(s => s, b => b ? "true" : "false");
    }

    public enum AlertTypes
    {
        Success,
        Info,
        Warning,
        Error
    }

    /// <summary>An icon name such as "mdi-account".</summary>
    public class Icon
    {
        public Icon(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public static implicit operator Icon(string name) => new Icon(name);

        public override string ToString() => Name;
    }
}
