// Stand-in for the maker's GlobalHealth.Model library (not part of this product): only the AllergyModel members that the linking files use.
namespace GlobalHealth.Model.Patients
{
    public class AllergyModel
    {
        public string AllergyName { get; set; }
        public string AdverseReaction { get; set; }
    }
}
