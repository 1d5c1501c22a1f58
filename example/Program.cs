using System;
using Velreza.Gitnautica.RepositoriesList.Application;
using Velreza.Gitnautica.RepositoriesList.Domain;
using Velreza.Gitnautica.RepositoriesList.Infrastructure;

// Lists the Git repositories beneath the folder given as the first argument.
IGitRepositoryDiscovery discovery = new FileSystemGitDiscovery();

await foreach (RepositoryItem item in discovery.DiscoverAsync(args[0]))
{
    Console.WriteLine($"{item.DisplayName} [{item.CurrentBranch}] {item.FullPath} (in {item.ParentFolder})");
}
