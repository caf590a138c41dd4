/*
 * Contract for a view model exposing an observable collection of positioned suggestions, with add,
 * remove and existence checks returning bool; remove and exists take the unwrapped model.
 */
using System.Collections.ObjectModel;

namespace BELVEDOR.ThickClient.CorePlugins
{
    internal interface ISuggestionPluginViewModel
    {
        ObservableCollection<PositionableModel<BELVEDOR.ThickClient.Interfaces.SuggestionModel>> SuggestionModels { get; }
        bool AddSuggestion(PositionableModel<Interfaces.SuggestionModel> positionableModel);
        bool RemoveSuggestion(Interfaces.SuggestionModel suggestionModel);
        bool SuggestionExists(Interfaces.SuggestionModel suggestionModel);
    }
}
