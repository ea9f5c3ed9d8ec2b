using System.Collections.Generic;
using Ixtalor.Models.Abstractions.DataAnnotations;

namespace Ixtalor.SharedEntity.Models
{
    /// <summary>
    /// Shared options model to all users and workgroups.
    /// </summary>
    public class SharedToPostViewModel
    {
        /// <summary>
        /// List of workgroups options are granted for.
        /// </summary>
        [NotEmpty(ErrorMessage = "List of workgroups which will be granted is required.")]
        public IEnumerable<SharedToWorkGroupPostViewModel> SharedToWorkGroups { get; set; }
    }
}
