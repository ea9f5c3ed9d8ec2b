using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Ixtalor.Models.Abstractions.DataAnnotations;

namespace Ixtalor.SharedEntity.Models
{
    /// <summary>
    /// Options to share to workgroup;
    /// </summary>
    public class SharedToWorkGroupPostViewModel
    {
        /// <summary>
        /// Workgroup ID.
        /// </summary>
        [Required(ErrorMessage = "Workgroup ID is required.")]
        [Range(1, long.MaxValue, ErrorMessage = "Wrong workgroup ID.")]
        public long Id { get; set; }

        /// <summary>
        /// Grants to enitity will be given to workgroup.
        /// </summary>
        [StringRange(new[] { "read", "basic-read", "write" })]
        public IEnumerable<string> Grants { get; set; } = Enumerable.Empty<string>();
    }
}
