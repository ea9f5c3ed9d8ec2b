// Stand-in for the maker's Ixtalor.Models.Abstractions library, which no registry serves.
using System.Collections;
using System.ComponentModel.DataAnnotations;

namespace Ixtalor.Models.Abstractions.DataAnnotations
{
    /// <summary>
    /// Valid when the list holds at least one item.
    /// </summary>
    public class NotEmptyAttribute : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            return value is IEnumerable items && items.GetEnumerator().MoveNext();
        }
    }
}
