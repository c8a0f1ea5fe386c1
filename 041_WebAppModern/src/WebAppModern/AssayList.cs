using System.Linq;
using TalviTo.Gen3.Database;
using AssayFilterType = TalviTo.Gen3.Services.SampleTrackingMgr.AssayFilterType;

namespace WebAppModern
{
    // The assays of the database service, as the sample and code set pages take them.
    public static class AssayList
    {
        // the code set page's assay choices
        public static Assay[] LoadAll()
        {
            Assay[] assays = ServiceLocator.Instance.Database.GetAssays(AssayFilterType.All);
            RunList.HandleDBError(true);
            // A null result from the database becomes an empty array, so the code set page can
            // bind it without a null check.
            return assays ?? new Assay[0];
        }

        public static Assay LoadByName(string name)
        {
            Assay assay = ServiceLocator.Instance.Database.GetAssay(name);
            RunList.HandleDBError();
            // Null when no assay has that name, so callers must check.
            return assay;
        }

        public static Assay FirstAssay
        {
            get
            {
                Assay[] assays = ServiceLocator.Instance.Database.GetAssays(AssayFilterType.All);
                RunList.HandleDBError(true);
                // Null when the database returns null or no assays.
                return assays == null ? null : assays.FirstOrDefault();
            }
        }
    }
}
