using System.Collections;
using Avalonia.Data.Converters;

namespace GarviNex.Converters;

public static class IsCollectionEmptyConverters
{
    /// <summary>
    /// True for null or a collection with no items.
    /// </summary>
    public static readonly IValueConverter IsEmpty =
        new FuncValueConverter<IEnumerable?, bool>(c => c == null || !c.GetEnumerator().MoveNext());

    public static readonly IValueConverter IsNotEmpty =
        new FuncValueConverter<IEnumerable?, bool>(c => c != null && c.GetEnumerator().MoveNext());
}
