/*
 * Translates account types between Pracnet GUIDs and Medinet integer IDs in both directions, using
 * one fixed four-entry table.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talmevik.LinkingMedinetAdapterUtils
{
    public static class LinkingConstants
    {
        // Pracnet account type GUID -> Medinet account type ID
        private static readonly Dictionary<Guid, int> AccountTypes = new Dictionary<Guid, int>
        {
            { new Guid("6F1D2C1E-5B3A-4D7E-9A10-0C1F2E3D4A51"), 1 }, // Private
            { new Guid("0B8E7A52-1C4D-4F6A-8E2B-3D5C7A9F1E62"), 2 }, // Medicare
            { new Guid("9C2F4E73-7D1A-4B8C-A6E5-2F4B6D8A0C73"), 3 }, // DVA
            { new Guid("3A5D8B94-2E6F-4C1D-B7A8-6E0C2F4D8B84"), 4 }  // WorkCover
        };

        /// <summary>
        /// Both a null input and a GUID missing from the table give null.
        /// </summary>
        public static int? GetMedinetAccountType(Guid? pracnetAccountTypeGuid)
        {
            int accountTypeId;
            if (pracnetAccountTypeGuid.HasValue && AccountTypes.TryGetValue(pracnetAccountTypeGuid.Value, out accountTypeId))
            {
                return accountTypeId;
            }
            return null;
        }

        public static Guid? GetPracnetAccountType(int? medinetAccountTypeId)
        {
            // Searches the values, and the cast to Guid? makes FirstOrDefault give null rather
            // than Guid.Empty when nothing matches. For example, 3 gives the GUID mapped to 3.
            // Both 5 and null give null, because a lifted int? comparison with null is false.
            return AccountTypes.Where(a => a.Value == medinetAccountTypeId).Select(a => (Guid?)a.Key).FirstOrDefault();
        }
    }
}
