/*
 * Declares one parameterless update returning a bool, so none of its input comes from the caller.
 */
namespace Talmevik.LinkingMedinetAdapterContracts.BusinessContracts
{
    public interface ILinkingLifeCardConfigurationBusiness
    {
        bool UpdateLifeCardConfigInfo();
    }
}
