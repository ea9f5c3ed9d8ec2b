using System.Collections.Generic;
using System.Linq;
using Ixtalor.Models.Abstractions.DataAnnotations;

namespace Ixtalor.SharedEntity.Models
{
    /// <summary>
    /// Shared entity model.
    /// </summary>
    public abstract class SharedEntityPostViewModel
    {
        /// <summary>
        /// Grants for all users entity will be given to.
        /// </summary>
        [StringRange(new[] { "read", "basic-read", "write" })]
        public IEnumerable<string> SharedToAll { get; set; } = Enumerable.Empty<string>();

        /// <summary>
        /// List of workgroups the entity will be shared to.
        /// </summary>
        public IEnumerable<SharedToWorkGroupPostViewModel> SharedToWorkGroups { get; set; } = Enumerable.Empty<SharedToWorkGroupPostViewModel>();
    }
}
