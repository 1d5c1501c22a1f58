using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Velreza.Gitnautica.RepositoriesList.Application;
using Velreza.Gitnautica.RepositoriesList.Domain;

namespace Velreza.Gitnautica.RepositoriesList.Infrastructure;

/// <summary>
/// Filesystem-based implementation of <see cref="IGitRepositoryDiscovery"/>.
/// Walks the directory tree of the supplied root, skipping hidden / irrelevant folders,
/// and yields a <see cref="RepositoryItem"/> for every directory that is a valid Git repository.
/// </summary>
public sealed class FileSystemGitDiscovery : IGitRepositoryDiscovery
{
    private const string GitDirName = ".git";

    /// <inheritdoc />
    public async IAsyncEnumerable<RepositoryItem> DiscoverAsync(
        string rootPath,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // A missing root yields an empty sequence instead of throwing.
        if (!Directory.Exists(rootPath))
        {
            yield break;
        }

        ConcurrentDictionary<string, byte> seen =
            new(OperatingSystem.IsWindows() || OperatingSystem.IsMacOS()
                ? StringComparer.OrdinalIgnoreCase
                : StringComparer.Ordinal);

        // Breadth-first walk, so shallower repositories are yielded before deeper ones.
        Queue<string> pending = new();
        pending.Enqueue(Path.GetFullPath(rootPath));

        while (pending.Count > 0)
        {
            // Cancellation surfaces as OperationCanceledException to the consumer.
            cancellationToken.ThrowIfCancellationRequested();

            string current = pending.Dequeue();

            string[] subDirectories;

            // Folders that cannot be listed, or that vanish during the walk, are skipped and the
            // scan goes on.
            try
            {
                subDirectories = Directory.GetDirectories(current);
            }
            catch (UnauthorizedAccessException)
            {
                continue;
            }
            catch (DirectoryNotFoundException)
            {
                continue;
            }

            foreach (string subDirectory in subDirectories)
            {
                cancellationToken.ThrowIfCancellationRequested();

                string folderName = Path.GetFileName(subDirectory);

                // A folder with a ".git" child is reported as a repository, and the ".git" folder
                // itself is never queued, so its contents are not walked.
                if (folderName.Equals(GitDirName, StringComparison.OrdinalIgnoreCase))
                {
                    string? repoPath = Path.GetDirectoryName(subDirectory);

                    if (repoPath is null)
                    {
                        continue;
                    }

                    string normalized = Path.GetFullPath(repoPath);

                    // On Windows and macOS, whose file systems ignore case, paths are compared
                    // case-insensitively, so two spellings of one folder count as one repository,
                    // and the first one found wins.
                    if (!seen.TryAdd(normalized, 0))
                    {
                        continue;
                    }

                    string displayName = Path.GetFileName(normalized);

                    // A repository at a drive root has no file name, so its full path is shown
                    // instead, for example "C:\".
                    if (string.IsNullOrEmpty(displayName))
                    {
                        displayName = normalized;
                    }

                    string? parent = Path.GetDirectoryName(normalized);
                    string parentFolder = string.IsNullOrEmpty(parent) ? string.Empty : Path.GetFileName(parent);

                    string currentBranch = ReadCurrentBranch(repoPath);

                    yield return new RepositoryItem
                    {
                        FullPath = normalized,
                        ParentFolder = parentFolder,
                        DisplayName = displayName,
                        CurrentBranch = currentBranch
                    };
                }
                else
                {
                    // Dot-prefixed folders and node_modules are never queued, so nothing beneath
                    // them is reported.
                    if (!folderName.StartsWith('.') && folderName != "node_modules")
                    {
                        pending.Enqueue(subDirectory);
                    }
                }
            }

            // Yields once per directory so that a long walk does not hold the caller's thread
            // between items.
            await Task.Yield();
        }
    }

    private const string HeadRefPrefix = "ref: refs/heads/";

    /// <summary>
    /// Reads the current branch name from <c>.git/HEAD</c>.
    /// Returns <see cref="string.Empty"/> for detached HEAD or unreadable files.
    /// </summary>
    private static string ReadCurrentBranch(string repoPath)
    {
        try
        {
            string headFile = Path.Combine(repoPath, GitDirName, "HEAD");

            if (!File.Exists(headFile))
            {
                return string.Empty;
            }

            string content = File.ReadAllText(headFile).Trim();

            if (content.StartsWith(HeadRefPrefix, StringComparison.Ordinal))
            {
                // For example, "ref: refs/heads/main" gives "main".
                return content[HeadRefPrefix.Length..].Trim();
            }

            // Detached HEAD — content is a SHA-1 hash
            return string.Empty;
        }
        catch
        {
            return string.Empty;
        }
    }
}
