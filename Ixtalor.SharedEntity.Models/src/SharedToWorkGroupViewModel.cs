using System.Collections.Generic;
using System.Linq;

namespace Ixtalor.SharedEntity.Models
{
    /// <summary>
    /// Options to share to workgroup.
    /// </summary>
    public class SharedToWorkGroupViewModel
    {
        /// <summary>
        /// Workgroup ID.
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Workgroup name.
        /// </summary>
        public string Name { get; set; }
      
        /// <summary>
        /// List of grants are granted to entity for workgroup.
        /// </summary>
        public IEnumerable<string> Grants { get; set; } = Enumerable.Empty<string>();
    }
}
