using JetBrains.Annotations;

namespace SyveTor.Shared.Entities
{
    /// <summary>
    /// For future use only.
    /// </summary>
    [PublicAPI]
    public enum PersonDocumentState
    {
        /// <summary>
        /// Not yet used anywhere in this data model.
        /// </summary>
        Valid,
        Invalid,	// has been superceded
        Plan
    }
}
