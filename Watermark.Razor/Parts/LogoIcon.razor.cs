namespace Watermark.Razor.Parts;

public partial class LogoIcon
{
}
