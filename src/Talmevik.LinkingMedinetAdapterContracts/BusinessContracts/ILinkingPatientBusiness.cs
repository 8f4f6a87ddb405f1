/*
 * Declares linking a pair of patients and pushing one patient's changes. It also declares an
 * existence check that accepts a null link GUID and answers with a bool.
 */
using System;
using Talmevik.LinkingMedinetAdapterContracts.DataContracts;

namespace Talmevik.LinkingMedinetAdapterContracts.BusinessContracts
{
    public interface ILinkingPatientBusiness
    {
        bool LinkPatientInfo(ILinkingPatient pracnetObj, ILinkingPatient medinetObj, bool replaceByPracnet);

        bool CheckLinkPatientExist(Guid? linkPatientGUID);

        bool UpdatePatientInfo(ILinkingPatient patient);
    }
}
