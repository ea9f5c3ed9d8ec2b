using System.Collections.Generic;
using System.Linq;

namespace Ixtalor.SharedEntity.Models
{
    /// <summary>
    /// Options to entity grant for all users.
    /// </summary>
    public class SharedToAllViewModel
    {
        /// <summary>
        /// Flag showing permissions are granted.
        /// </summary>
        public bool Activated { get; set; }

        /// <summary>
        /// List of grants are granted.
        /// </summary>
        public IEnumerable<string> Grants { get; set; } = Enumerable.Empty<string>();
    }
}
