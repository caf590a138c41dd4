namespace BELVEDOR.ThickClient.CorePlugins;

using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

using CommunityToolkit.Mvvm.ComponentModel;

using Torritix.Client.Framework.UX.WPF;

using BELVEDOR.ThickClient.Interfaces;
using BELVEDOR.Resources;

/// <summary>
/// ViewModel for managing suggestions and related content presentation within the application.
/// Implements functionality to add, remove, and check the existence of suggestions.
/// </summary>
internal class SuggestionPluginViewModel
        : ObservableObject, ISuggestionPluginViewModel
{
    private readonly Torritix.Client.Framework.Common.ILog _log;
    private ObservableCollection<PositionableModel<SuggestionModel>>?
            _suggestionModels;

    private string _suggestionsContentTitle;

    /// <summary>
    /// Gets or sets the collection of suggestion models.
    /// Each model contains details relevant to a suggestion, along with positional data.
    /// </summary>
    public ObservableCollection<PositionableModel<SuggestionModel>>? SuggestionModels
    {
        get => _suggestionModels;
        set => SetProperty(
                ref _suggestionModels,
                value);
    }

    /// <summary>
    /// Gets or sets the title of the suggestions content.
    /// </summary>
    public string SuggestionsContentTitle
    {
        get => _suggestionsContentTitle;
        set => SetProperty(
                ref _suggestionsContentTitle,
                value);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SuggestionPluginViewModel" /> class.
    /// </summary>
    /// <param name="log">The logger instance used for logging within the SuggestionPluginViewModel.</param>
    public SuggestionPluginViewModel(
            Torritix.Client.Framework.Common.ILog log)
    {
        this._log = log;
        // The collection is created up front, so the add, remove and exists methods start from an
        // empty list rather than null.
        this._suggestionModels =
                new ObservableCollection<PositionableModel<SuggestionModel>>();
        this._suggestionsContentTitle = Resources.SuggestionsContentTitle;
    }

    /// <summary>
    /// Adds a suggestion to the view model's collection of suggestion models.
    /// The method determines the correct position based on the provided model's position value.
    /// </summary>
    /// <param name="positionableModel">The suggestion model encapsulated with its position to be added.</param>
    /// <returns>True if the suggestion is successfully added; otherwise, false.</returns>
    public bool AddSuggestion(
            PositionableModel<SuggestionModel> positionableModel)
    {
        if (positionableModel == null)
        {
            return false;
        }

        // A linear scan keeps the list ordered by Position, and entries with equal positions stay
        // in arrival order. For example, with positions [1, 3, 3, 5], adding a 3 inserts at index
        // 3. On an empty list it inserts at index 0.
        int insertPosition = 0;
        while (insertPosition <
               this.SuggestionModels?.Count && this.SuggestionModels[insertPosition].Position <=
               positionableModel.Position)
        {
            insertPosition++;
        }

        _log.Info($"Adding Suggestion {positionableModel.Item.ButtonTitle}");
        // The method returns true whenever the argument is not null. Duplicate items are not
        // rejected.
        _suggestionModels?.Insert(index: insertPosition, positionableModel);

        _log.Info($"Done Adding Suggestion {positionableModel.Item.ButtonTitle}");

        return true;
    }

    /// <summary>
    /// Removes a suggestion from the collection of suggestion models in the ViewModel.
    /// </summary>
    /// <param name="suggestionModel">The suggestion model to be removed.</param>
    /// <returns>True if the suggestion is successfully removed; otherwise, false.</returns>
    public bool RemoveSuggestion(
            SuggestionModel suggestionModel)
    {
        if (suggestionModel == null)
        {
            return false;
        }

        var result = false;
        // Matching uses == on SuggestionModel, which is reference equality unless that type
        // overloads it. Only the first match is removed.
        var existingSuggestion =
                _suggestionModels.FirstOrDefault(t => t.Item == suggestionModel);

        if (existingSuggestion == null)
        {
            return result;
        }

        _suggestionModels.Remove(item: existingSuggestion);
        result = true;
        return result;

    }

    /// <summary>
    /// Checks if a specified suggestion exists within the collection of suggestion models.
    /// </summary>
    /// <param name="suggestionModel">The suggestion model to check for existence.</param>
    /// <returns>True if the suggestion exists, otherwise false.</returns>
    public bool SuggestionExists(
            SuggestionModel suggestionModel)
    {
        if (suggestionModel == null)
        {
            return false;
        }

        var result = false;
        // The same == match is used as in RemoveSuggestion, so an exists check agrees with what a
        // remove would find.
        var existingSuggestion =
                _suggestionModels.FirstOrDefault(t => t.Item == suggestionModel);

        if (existingSuggestion == null)
        {
            return result;
        }

        result = true;
        return result;

    }

}
