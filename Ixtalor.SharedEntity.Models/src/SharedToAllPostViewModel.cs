using System.Collections.Generic;
using System.Linq;
using Ixtalor.Models.Abstractions.DataAnnotations;

namespace Ixtalor.SharedEntity.Models
{
    /// <summary>
    /// Options to entity grant for all users.
    /// </summary>
    public class SharedToAllPostViewModel
    {
        /// <summary>
        /// Flag showing permissions are granted.
        /// </summary>
        public bool Activated { get; set; }

        /// <summary>
        /// List of grants to grant.
        /// </summary>
        [StringRange(new[] { "read", "basic-read", "write" })]
        public IEnumerable<string> Grants { get; set; } = Enumerable.Empty<string>();
    }
}
