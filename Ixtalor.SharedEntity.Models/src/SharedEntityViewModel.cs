using System.Collections.Generic;
using System.Linq;

namespace Ixtalor.SharedEntity.Models
{
    /// <summary>
    /// Shared entity model to entity question grants.
    /// </summary>
    public abstract class SharedEntityViewModel
    {
        /// <summary>
        /// Grants that all users have for entity.
        /// </summary>
        public IEnumerable<string> SharedToAll { get; set; } = Enumerable.Empty<string>();

        /// <summary>
        /// List of workgroups the entity shared for.
        /// </summary>
        public IEnumerable<SharedToWorkGroupViewModel> SharedToWorkGroups { get; set; } = Enumerable.Empty<SharedToWorkGroupViewModel>();
    }
}
