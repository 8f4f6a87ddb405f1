/*
 * Declares one read of Pracnet waiting-room views for a Medinet doctor GUID. The GUID may be null.
 */
using System;
using System.Collections.Generic;
using Talmevik.LinkingMedinetAdapterContracts.DataContracts;

namespace Talmevik.LinkingMedinetAdapterContracts.BusinessContracts
{
    public interface ILinkingWaitingRoomBusiness
    {
        IList<ILinkingWaitingRoomView> GetPracnetWaitingRoomViews(Guid? medinetDoctorGuid);
    }
}
