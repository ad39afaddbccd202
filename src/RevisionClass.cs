/// <summary>
/// Version parts held as string constants, plus MainVersion and FullVersion written out as joined
/// strings.
/// </summary>
internal static class RevisionClass
{
    public const string Major = "2";
    public const string Minor = "0";
    public const string Build = "1";
    public const string Revision = "71";
    public const string MainVersion = "2.0";
    public const string FullVersion = "2.0.1.71";
}
