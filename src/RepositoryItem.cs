namespace Velreza.Gitnautica.RepositoriesList.Domain;

/// <summary>
/// A Git repository found on disk.
/// </summary>
public sealed class RepositoryItem
{
    /// <summary>The repository's full path.</summary>
    public string FullPath { get; init; } = string.Empty;

    /// <summary>The name of the folder that holds the repository.</summary>
    public string ParentFolder { get; init; } = string.Empty;

    /// <summary>The name shown for the repository.</summary>
    public string DisplayName { get; init; } = string.Empty;

    /// <summary>The current branch, or empty for a detached or unreadable HEAD.</summary>
    public string CurrentBranch { get; init; } = string.Empty;
}
