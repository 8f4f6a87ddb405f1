/*
 * Settable implementation of ILinkingMedicareItemView holding an item number string and its
 * description.
 */
namespace Talmevik.LinkingMedinetAdapterContracts.DataContracts
{
    public class LinkingMedicareItemViewDto : ILinkingMedicareItemView
    {
        public string ItemNum { get; set; }
        public string Description { get; set; }
    }
}
