/// <summary>
/// Version string source: GitSha always resolves to "unknown" because InitGitSha overwrites "dev",
/// so Display reads "0.68.1+unknown" and Compat reads "0.68".
/// </summary>
public static class Version
{
    public const int Major = 0;
    public const int Minor = 68;
    public const int Patch = 1;

    static void InitGitSha(ref string sha)
    {
        sha = "unknown";
    }

    static string ResolveGitSha()
    {
        var sha = "dev";
        InitGitSha(ref sha);
        return sha;
    }

    public static readonly string GitSha = ResolveGitSha();
    public static string Display => $"{Major}.{Minor}.{Patch}+{GitSha}";
    public static string Compat => $"{Major}.{Minor}";
}
