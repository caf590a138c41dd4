namespace BELVEDOR.ThickClient.CorePlugins;

using System.Diagnostics.CodeAnalysis;

using Microsoft;

/// <summary>
/// Represents a model that includes a position and an item, with validation to ensure the item is not null.
/// </summary>
/// <typeparam name="T">The type of the item, constrained to be a non-null class.</typeparam>
internal class PositionableModel<
        T>
        where T : class
{
    /// <summary>
    /// Gets or sets the item associated with this model.
    /// </summary>
    [NotNull]
    public T Item { get; set; }

    /// <summary>
    /// Gets or sets the position of the model, which represents its order or placement.
    /// </summary>
    public int Position { get; set; }

    /// <summary>
    /// Initializes a new instance of the PositionableModel class.
    /// </summary>
    /// <param name="position">The position of the model.</param>
    /// <param name="item">The item associated with this model.</param>
    public PositionableModel(
            int position,
            [NotNull] T item)
    {
        // Requires.NotNull throws ArgumentNullException for a null item, so a model never starts
        // with a null Item.
        Requires.NotNull(item, nameof(item));
        Item = item;
        Position = position;
    }

    /// <inheritdoc />
    /// <summary>
    /// Returns the string representation of the Item.
    /// </summary>
    /// <returns>A string representation of the Item.</returns>
    public override string? ToString()
    {
        // The null-conditional operator guards against Item being set to null later through its
        // public setter.
        return Item?.ToString();
    }
}
