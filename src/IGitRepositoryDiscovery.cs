using System.Collections.Generic;
using System.Threading;
using Velreza.Gitnautica.RepositoriesList.Domain;

namespace Velreza.Gitnautica.RepositoriesList.Application;

/// <summary>
/// Finds the Git repositories beneath a folder.
/// </summary>
public interface IGitRepositoryDiscovery
{
    /// <summary>
    /// Yields, one by one, a <see cref="RepositoryItem"/> for each Git repository beneath
    /// <paramref name="rootPath"/>. A root that does not exist yields nothing.
    /// </summary>
    /// <param name="rootPath">The folder to search.</param>
    /// <param name="cancellationToken">Stops the search with an <see cref="System.OperationCanceledException"/>.</param>
    IAsyncEnumerable<RepositoryItem> DiscoverAsync(string rootPath, CancellationToken cancellationToken = default);
}
