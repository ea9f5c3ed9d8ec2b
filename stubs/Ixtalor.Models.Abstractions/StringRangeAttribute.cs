// Stand-in for the maker's Ixtalor.Models.Abstractions library, which no registry serves.
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Ixtalor.Models.Abstractions.DataAnnotations
{
    /// <summary>
    /// Valid when every string in the list is one of the allowed values; null is left to Required.
    /// </summary>
    public class StringRangeAttribute : ValidationAttribute
    {
        private readonly string[] _allowed;

        public StringRangeAttribute(string[] allowed)
        {
            _allowed = allowed;
        }

        public override bool IsValid(object value)
        {
            return value is not IEnumerable<string> values || values.All(_allowed.Contains);
        }
    }
}
