/*
 * Import item marking a named scope together with its occurrence kind; it is always valid, because
 * it carries no value that could be missing.
 */
namespace Torritix.Obviria.Configuration.Transform
{
    public sealed class ScopeItem : ImportItem
    {
        #region Constructors and destructors
        public ScopeItem(string name, ScopeOccurence eOccurence)
        {
            Name = name;
            Occurence = eOccurence;
        }
        #endregion

        #region Properties
        public string Name { get; }

        public ScopeOccurence Occurence { get; }

        public override bool IsValid
        {
            get { return true; }
        }
        #endregion
    }
}
