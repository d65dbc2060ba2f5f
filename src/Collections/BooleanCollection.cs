/*
 * Fixed read-only list of exactly two pairs, true labelled "Yes" then false labelled "No", for
 * showing a boolean choice as text.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Lannera.Afx.Collections
{
    public class BooleanCollection : ReadOnlyCollection<KeyValuePair<bool, string>>
    {
        public BooleanCollection()
            : base(new[]
                       {
                           new KeyValuePair<bool, string>(true, "Yes"), 
                           new KeyValuePair<bool, string>(false, "No")
                       })
        {
        }
    }
}
