/*
 * Reads every row of the PracnetMedicareItemViewForMedi view from the Pracnet database with a data
 * reader and returns the rows, in reader order, as a list of item-number and description views,
 * turning database nulls into null strings.
 */
using Talmevik.LinkingMedinetAdapterContracts.BusinessContracts;
using Talmevik.LinkingMedinetAdapterContracts.Common;
using Talmevik.LinkingMedinetAdapterContracts.DataContracts;
using System;
using System.Collections.Generic;

namespace Talmevik.LinkingMedinetAdapterBusiness
{
    public class LinkingMedicareItemBusiness : ILinkingMedicareItemBusiness
    {
        public IList<ILinkingMedicareItemView> GetPracnetMedicareItemViews()
        {
            List<ILinkingMedicareItemView> itemViews = new List<ILinkingMedicareItemView>();
            try
            {
                // Get Pracnet items item
                var pracnetQuery = "Select * from PracnetMedicareItemViewForMedi";

                using var reader = DatabaseConnectionManagement.PracnetDatabaseHelper.ExecDataReader(pracnetQuery);
                while (reader.Read())
                {
                    // A DBNull column becomes null rather than the text of DBNull, so an absent
                    // item number or description stays distinguishable from an empty one.
                    var itemView = new LinkingMedicareItemViewDto
                    {
                        ItemNum = reader["ItemNum"] == DBNull.Value ? null : reader["ItemNum"].ToString(),
                        Description = reader["Description"] == DBNull.Value ? null : reader["Description"].ToString()
                    };
                    itemViews.Add(itemView);
                }
                // The reader is closed here and disposed again by the using declaration when the
                // try block ends.
                reader.Close();
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return itemViews;
        }
    }
}
