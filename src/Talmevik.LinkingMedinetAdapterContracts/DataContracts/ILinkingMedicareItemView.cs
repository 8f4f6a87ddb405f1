/*
 * A get-only Medicare item view holding just an item number and a description.
 */
namespace Talmevik.LinkingMedinetAdapterContracts.DataContracts
{
    public interface ILinkingMedicareItemView
    {
        string ItemNum { get; }
        string Description { get; }
    }
}
