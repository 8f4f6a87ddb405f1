using System;
using System.Linq;
using Talmevik.LinkingMedinetAdapterBusiness;
using Talmevik.LinkingMedinetAdapterContracts.DataContracts;
using Talmevik.LinkingMedinetAdapterCore.Domains.Medinet;
using Talmevik.LinkingMedinetAdapterCore.Domains.Pracnet;
using Xunit;

namespace Talmevik.LinkingMedinetAdapter.Tests
{
    // Link*Info: both records merged field by field, the cross-reference GUIDs set, saved as a caller saves.
    public class LinkTests : LinkingTest
    {
        [Fact]
        public void LinkBusinessInfo_MergesBothRecordsAndCrossLinksThem()
        {
            Guid pracnetGuid = Guid.NewGuid(), medinetGuid = Guid.NewGuid();
            Seed(Pracnet(), new Business { GUID = pracnetGuid, Name = "Pracnet Clinic", ABN = "", Note = "from pracnet" });
            Seed(Medinet(), new TBusiness { BusinessGUID = medinetGuid, Name = "Medinet Clinic", ABN = "51 824 753 556", ACN = "824 753 556" });

            bool linked = new LinkingBusinessBusiness().LinkBusinessInfo(
                Contract.Of<ILinkingBusiness>(new { GUID = pracnetGuid }), Contract.Of<ILinkingBusiness>(new { GUID = medinetGuid }), true);
            SaveLinks();

            Assert.True(linked);
            Business pracnet = Pracnet().Businesses.Single();
            TBusiness medinet = Medinet().TBusinesses.Single();
            Assert.Equal(new[] { "Pracnet Clinic", "51 824 753 556", "824 753 556", "from pracnet" }, new[] { pracnet.Name, pracnet.ABN, pracnet.ACN, pracnet.Note });
            Assert.Equal(new[] { "Pracnet Clinic", "51 824 753 556", "824 753 556", "from pracnet" }, new[] { medinet.Name, medinet.ABN, medinet.ACN, medinet.Note });
            Assert.Equal(medinetGuid, pracnet.MedinetBusinessGuid);
            Assert.Equal(pracnetGuid, medinet.PracnetBusinessGuid);
        }
    }
}
