/*
 * Checks FileSystemGitDiscovery against real folder trees built under a fresh temporary directory.
 * xUnit builds a new instance for each test, so each test gets its own _root, and Dispose deletes
 * it afterwards. Each test makes repositories with MakeRepository, drains the async stream into a
 * list through the DiscoverAsync helper and compares the items in order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Velreza.Gitnautica.RepositoriesList.Application;
using Velreza.Gitnautica.RepositoriesList.Domain;
using Velreza.Gitnautica.RepositoriesList.Infrastructure;
using Xunit;

namespace Velreza.Gitnautica.RepositoriesList.Tests;

/// <summary>
/// Tests of <see cref="FileSystemGitDiscovery"/> on folders made under a temporary directory.
/// </summary>
public sealed class FileSystemGitDiscoveryTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory().FullName;

    private readonly IGitRepositoryDiscovery _discovery = new FileSystemGitDiscovery();

    public void Dispose() => Directory.Delete(_root, recursive: true);

    /// <summary>Makes a repository at <paramref name="relativePath"/>, with a HEAD unless it is null.</summary>
    private string MakeRepository(string relativePath, string? head)
    {
        string path = Path.Combine(_root, relativePath);
        // A repository here is only a folder holding an empty .git folder, which is all the
        // discovery needs to report it.
        Directory.CreateDirectory(Path.Combine(path, ".git"));

        // A null head leaves .git without a HEAD file, the unreadable case that must give an empty
        // branch.
        if (head is not null)
        {
            File.WriteAllText(Path.Combine(path, ".git", "HEAD"), head);
        }

        return path;
    }

    private Task<List<RepositoryItem>> DiscoverAsync(string rootPath, CancellationToken cancellationToken = default) =>
        _discovery.DiscoverAsync(rootPath, cancellationToken).ToListAsync().AsTask();

    [Fact]
    public async Task FindsRepositoriesShallowerFirst()
    {
        // The deep repository is made first, so its coming second shows that the order follows
        // depth, not creation.
        string deep = MakeRepository(Path.Combine("group", "deep"), "ref: refs/heads/feature/x\n");
        string shallow = MakeRepository("shallow", "ref: refs/heads/main\n");

        List<RepositoryItem> items = await DiscoverAsync(_root);

        Assert.Equal(2, items.Count);
        // The shallow repository sits directly in the root, so its ParentFolder is the temporary
        // folder's own name.
        Assert.Equal((shallow, Path.GetFileName(_root), "shallow", "main"),
            (items[0].FullPath, items[0].ParentFolder, items[0].DisplayName, items[0].CurrentBranch));
        // The expected branch keeps its slash, so only the ref prefix and the trailing newline may
        // be dropped.
        Assert.Equal((deep, "group", "deep", "feature/x"),
            (items[1].FullPath, items[1].ParentFolder, items[1].DisplayName, items[1].CurrentBranch));
    }

    [Fact]
    public async Task SkipsDotFoldersNodeModulesAndGitInsidesButNotNestedRepositories()
    {
        MakeRepository(Path.Combine(".hidden", "repo"), null);
        MakeRepository(Path.Combine("node_modules", "repo"), null);
        // A repository inside another's .git folder must not be found, while outer/inner below
        // must be, after outer because it is deeper.
        MakeRepository(Path.Combine("outer", ".git", "modules", "repo"), null);
        string nested = MakeRepository(Path.Combine("outer", "inner"), null);

        List<RepositoryItem> items = await DiscoverAsync(_root);

        Assert.Equal([Path.Combine(_root, "outer"), nested], items.Select(item => item.FullPath));
    }

    [Fact]
    public async Task KeepsSiblingsWhoseNamesDifferOnlyInCase()
    {
        MakeRepository("repo", null);
        // Where case is ignored this call reuses the repo folder, so only one repository exists.
        MakeRepository("Repo", null);

        // Two folders on a case-sensitive file system, one where case is ignored.
        Assert.Equal(Directory.GetDirectories(_root).Length, (await DiscoverAsync(_root)).Count);
    }

    [Fact]
    public async Task DetachedOrMissingHeadGivesEmptyBranch()
    {
        MakeRepository("detached", "0123456789abcdef0123456789abcdef01234567\n");
        MakeRepository("missing", null);

        List<RepositoryItem> items = await DiscoverAsync(_root);

        Assert.Equal(2, items.Count);
        Assert.All(items, item => Assert.Equal(string.Empty, item.CurrentBranch));
    }

    [Fact]
    public async Task MissingRootYieldsNothing()
    {
        Assert.Empty(await DiscoverAsync(Path.Combine(_root, "absent")));
    }

    [Fact]
    public async Task CancelledTokenThrows()
    {
        MakeRepository("repo", null);

        // ThrowsAnyAsync also accepts subclasses such as TaskCanceledException.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(
            () => DiscoverAsync(_root, new CancellationToken(canceled: true)));
    }
}
